/*
 * Sends text to the launcher's speech service. It accepts either a ReadableString, whose spoken
 * form is used, or a plain string.
 */
using System.Threading.Tasks;
using Grpc.Core;
using TtsServiceProto;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients
{
    public interface IProdigiTtsServiceClient
    {
        /// <summary>Speaks the text's spoken form.</summary>
        Task SpeakAsync(ReadableString text);

        Task SpeakAsync(string text);
    }

    public sealed class ProdigiTtsServiceClient : IProdigiTtsServiceClient
    {
        private readonly GrpcTtsService.GrpcTtsServiceClient _client = new(ProdigiGrpcChannel.Create());

        /// <summary>
        /// A null ReadableString gives null text, which the string overload sends as an empty
        /// string.
        /// </summary>
        public Task SpeakAsync(ReadableString text) => SpeakAsync(text?.SpokenString);

        public async Task SpeakAsync(string text)
        {
            // Only RpcException is caught and logged; any other exception still reaches the
            // caller.
            try
            {
                await _client.SpeakAsync(new SpeakRequest { Text = text ?? string.Empty });
            }
            catch (RpcException e)
            {
                // Speech accompanies what is shown; a missing speech service must not stop the caller.
                NLogger.Warn("The text could not be spoken", e);
            }
        }
    }
}
