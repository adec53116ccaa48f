namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models
{
    /// <summary>The operating system the program runs on, as written in the support reports.</summary>
    public sealed class OSInfo
    {
        public string Name { get; set; } = string.Empty;

        public string Version { get; set; } = string.Empty;

        public string Architecture { get; set; } = string.Empty;

        public override string ToString() => $"{Name} {Version} ({Architecture})";
    }
}
