// Stand-in of the sound device (this machine has no audio output): it logs each sound it
// would play, and, like the device, does not restart a sound that is still playing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    public sealed class SoundPlayer : ISoundPlayer
    {
        /// <summary>How long a beep lasts.</summary>
        private static readonly TimeSpan SoundDuration = TimeSpan.FromMilliseconds(150);

        private readonly Dictionary<string, DateTime> _playingUntil = new();

        public Task PlayDebounceAsync(string sound)
        {
            lock (_playingUntil)
            {
                DateTime now = DateTime.UtcNow;
                if (_playingUntil.TryGetValue(sound, out DateTime until) && until > now)
                {
                    return Task.CompletedTask;
                }

                _playingUntil[sound] = now + SoundDuration;
            }

            NLogger.Debug($"Sound played: {sound}");
            return Task.CompletedTask;
        }
    }
}
