/*
 * Gets the current UTC time from the Date header of a HEAD request to the configured time server.
 * A missing URL, an error status or an absent header each throw.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

namespace Zaltaria.Prodigi.ProdigiCommon.Service
{
    /// <summary>Reads the standard Date header of the time server's answer (URL from the setting Urls:TimeServer).</summary>
    public sealed class ExternalDateTimeService : IExternalDateTimeService
    {
        /// <summary>
        /// One HttpClient is shared by every instance, and each request times out after 15 seconds.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
        private readonly string _timeServerUrl;

        public ExternalDateTimeService(IConfiguration configuration)
        {
            // The URL is read once, at construction; later configuration changes are not seen.
            _timeServerUrl = configuration[ProdigiConstants.CONFIG_TIME_SERVER_URL];
        }

        public async Task<DateTime> GetCurrentUtcDateFromServerAsync()
        {
            // The check runs on each call, so a missing URL surfaces at the first request rather
            // than at construction.
            if (string.IsNullOrWhiteSpace(_timeServerUrl))
            {
                throw new InvalidOperationException($"No time server set ({ProdigiConstants.CONFIG_TIME_SERVER_URL})");
            }

            // HEAD is enough because only the response headers are read.
            using var request = new HttpRequestMessage(HttpMethod.Head, _timeServerUrl);
            using HttpResponseMessage response = await Http.SendAsync(request).ConfigureAwait(false);
            // A non-success status throws HttpRequestException.
            response.EnsureSuccessStatusCode();
            // The HTTP Date header has whole-second precision, so the result has no fraction of a
            // second.
            return response.Headers.Date?.UtcDateTime ?? throw new InvalidOperationException("The time server sent no Date header");
        }
    }
}
