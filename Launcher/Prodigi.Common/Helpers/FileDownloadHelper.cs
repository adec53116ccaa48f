using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static class FileDownloadHelper
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// True when the server answers a HEAD request for the URL with a 2xx status. A server that
        /// cannot be reached throws (HttpRequestException, TaskCanceledException).
        /// </summary>
        public static async Task<bool> FileExistsAsync(string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, url);
            using HttpResponseMessage response = await Http.SendAsync(request).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
    }
}
