/*
 * Sends requests to the licence server through one shared HttpClient and turns any outcome into a
 * status and optional JSON, or times a GET to rate the network. Neither method throws: failures
 * become return values, and SendAsync also logs them.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Prodigi.Grpc.Service.Helper
{
    /// <summary>Requests to the licence server.</summary>
    public static class LicenseServerRequests
    {
        /// <summary>
        /// Because the client's own timeout is turned off, each call's CancellationTokenSource sets
        /// its time limit.
        /// </summary>
        private static readonly HttpClient HttpClient = new() { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>The HTTP status (0: no answer) and the JSON of an accepted request (null when refused).</summary>
        public static async Task<(int Status, JToken? Json)> SendAsync(HttpMethod method, string? url, string? accessToken, NetworkQuality networkQuality = NetworkQuality.High)
        {
            try
            {
                // For an enum value n, the limit set below is 10 × (1 + n) seconds, so 0 gives 10
                // s and 2 gives 30 s.
                using var request = new HttpRequestMessage(method, url);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }
                // A poorer network gets longer to answer.
                using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10 * (1 + (int)networkQuality)));
                using HttpResponseMessage response = await HttpClient.SendAsync(request, cancel.Token);
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    NLogger.Info($"The licence server refused {url}: {(int)response.StatusCode}");
                    return ((int)response.StatusCode, null);
                }
                // An empty or blank success body becomes an empty JObject, so callers can tell an
                // accepted request from a refused one by Json being non-null.
                return ((int)response.StatusCode, string.IsNullOrWhiteSpace(body) ? new JObject() : JToken.Parse(body));
            }
            catch (Exception e)
            {
                // Timeouts, network errors and JSON that does not parse all end up here as status
                // 0.
                NLogger.Warn($"The licence server did not answer {url}", e);
                return (0, null);
            }
        }

        /// <summary>High when the server answers (whatever the answer) within 2 s, Low within 5 s, Poor otherwise.</summary>
        public static async Task<NetworkQuality> MeasureNetworkQualityAsync(string? url)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                using HttpResponseMessage response = await HttpClient.GetAsync(url, cancel.Token);
                // GetAsync buffers the whole body before it returns, so the download time counts
                // toward the 2 s.
                return stopwatch.Elapsed < TimeSpan.FromSeconds(2) ? NetworkQuality.High : NetworkQuality.Low;
            }
            catch (Exception)
            {
                return NetworkQuality.Poor;
            }
        }
    }
}
