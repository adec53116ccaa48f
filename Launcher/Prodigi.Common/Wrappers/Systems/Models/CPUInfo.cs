namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models
{
    /// <summary>The machine's processor, as written in the support reports.</summary>
    public sealed class CPUInfo
    {
        public string Name { get; set; } = string.Empty;

        public int LogicalProcessors { get; set; }

        public override string ToString() => $"{Name}, {LogicalProcessors} logical processors";
    }
}
