using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems
{
    public interface ISoundPlayer
    {
        /// <summary>
        /// Plays the sound (a name from Zaltaria.Resources.Sounds); a sound asked for again while it
        /// still plays is not started twice.
        /// </summary>
        Task PlayDebounceAsync(string sound);
    }
}
