/*
 * Runs one speech engine for every application over gRPC. The constructor points the engine at the
 * voices folder, loads it, hooks its word callback and records the engine and voice versions in
 * the database. Speak stops any current speech and starts the new text under a lock. It also
 * stores that text so the word callback can cut each spoken word out of it by position. Failures
 * are logged and published to the other applications, and Speak still returns normally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriteNia.BabTTSNet;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using TtsServiceProto;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.Grpc.Service.Services
{
    /// <summary>
    /// Speaks for every application with the text-to-speech engine (BriteNia's BabTTS). A new text
    /// interrupts the one being spoken. Engine failures are published as TtsEngineErrorEvent.
    /// </summary>
    public sealed class TtsService : GrpcTtsService.GrpcTtsServiceBase, IDisposable
    {
        /// <summary>The InstalledDLL variant of the speech engine.</summary>
        internal const string TTS_VARIANT = "tts";

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Serializes the stop, the text swap and the speak call, so two requests cannot interleave
        /// these steps.
        /// </summary>
        private readonly object _sync = new();
        private readonly BabTTS? _tts;
        /// <summary>
        /// Read by OnWord without the lock, which copies it first so that a swap during the
        /// callback cannot change the string it slices.
        /// </summary>
        private string _text = string.Empty;

        /// <summary>Raised for each word the engine speaks (from the engine's word events), with the word.</summary>
        public event Action<string>? WordSpoken;

        public TtsService(IEventAggregator eventAggregator, IConfiguration configuration)
        {
            _eventAggregator = eventAggregator;
            // The path is combined with the program folder, so the default "voices" is the folder
            // beside the executable, while an absolute configured path is used as it stands.
            string voices = configuration["Tts:VoicesPath"] ?? "voices";
            Helpers.AcaTTSPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, voices);
            try
            {
                // Load gives false as well when the engine is loaded already; creating the instance
                // tells whether it is there.
                Helpers.Load();
                // If Load or this constructor throws, _tts stays null and every Speak reports the
                // engine as unavailable. A later failure in RecordInstalledVoices is reported the
                // same way but leaves the engine usable.
                _tts = new BabTTS();
                _tts.OnWord += OnWord;
                RecordInstalledVoices(_tts);
            }
            catch (Exception e)
            {
                ReportError($"The speech engine could not be started from {Helpers.AcaTTSPath}: {e.Message}");
            }
        }

        public override Task<Empty> Speak(SpeakRequest request, ServerCallContext context)
        {
            if (_tts == null)
            {
                ReportError("The speech engine is not available");
                return Task.FromResult(new Empty());
            }
            lock (_sync)
            {
                _tts.Stop();
                _text = request.Text;
                BabTtsError error = _tts.Speak(request.Text, true);
                if (error != BabTtsError.E_BABTTS_NOERROR)
                {
                    ReportError($"The speech engine could not speak: {Helpers.GetEnumDescription(error)}");
                }
            }
            return Task.FromResult(new Empty());
        }

        private int OnWord(BABTTSUNITINFO info)
        {
            string text = _text;
            // Offsets index into the stored text: with "hello world", dwPos 6 and dwLength 5 give
            // "world". A word that would run past the end of the current text is skipped.
            if (info != null && info.dwPos + info.dwLength <= text.Length)
            {
                WordSpoken?.Invoke(text.Substring((int)info.dwPos, (int)info.dwLength));
            }
            return 0;
        }

        private void ReportError(string message)
        {
            NLogger.Error(message);
            _eventAggregator.GetEvent<TtsEngineErrorEvent>().PublishCrossApplicationEvent(message);
        }

        /// <summary>Records the engine's version and its voices (with their versions) for the reports.</summary>
        private static void RecordInstalledVoices(BabTTS tts)
        {
            // A null voice list is treated as no voices.
            string[] voices = tts.VoiceList ?? new string[0];
            var installedVoices = voices.Select(voice =>
            {
                // Opening each voice reads its version from InstanceInfo. ToList runs all these
                // opens at once, before any database work.
                tts.Open(voice);
                return new InstalledTtsVoice { Variant = voice, VersionString = tts.InstanceInfo.Version };
            }).ToList();
            if (voices.Length > 0)
            {
                // The loop leaves the last voice open, so the first voice is opened again to make
                // it current.
                tts.Open(voices[0]);
            }
            using var dataContext = new DataContext();
            // Replaces the whole voice table but only this engine's rows in the DLL table, and
            // saves both changes in one SaveChanges.
            dataContext.InstalledTtsVoices.RemoveRange(dataContext.InstalledTtsVoices);
            dataContext.InstalledTtsVoices.AddRange(installedVoices);
            dataContext.InstalledDLLs.RemoveRange(dataContext.InstalledDLLs.Where(dll => dll.Variant == TTS_VARIANT));
            dataContext.InstalledDLLs.Add(new InstalledDLL { Variant = TTS_VARIANT, VersionString = BabTTS.Version });
            dataContext.SaveChanges();
        }

        public void Dispose()
        {
            _tts?.Dispose();
        }
    }
}
