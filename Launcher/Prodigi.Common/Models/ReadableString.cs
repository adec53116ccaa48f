using System.Linq;

namespace Zaltaria.Prodigi.ProdigiCommon.Models
{
    /// <summary>
    /// A text shown on screen and spoken: DisplayString is what the user reads, SpokenString what
    /// the speech engine says (the same text unless given apart).
    /// </summary>
    public sealed class ReadableString
    {
        public ReadableString(string displayString, string? spokenString = null)
        {
            DisplayString = displayString ?? string.Empty;
            SpokenString = spokenString ?? DisplayString;
        }

        public string DisplayString { get; }

        public string SpokenString { get; }

        /// <summary>
        /// Formats both forms of the text with the matching forms of the arguments.
        /// </summary>
        public static ReadableString Format(ReadableString format, params ReadableString[] args) =>
            new(string.Format(format.DisplayString, args.Select(a => (object)a.DisplayString).ToArray()),
                string.Format(format.SpokenString, args.Select(a => (object)a.SpokenString).ToArray()));

        public static implicit operator ReadableString(string text) => new(text);

        public override string ToString() => DisplayString;
    }
}
