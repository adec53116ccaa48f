namespace Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums
{
    /// <summary>Quality of the connection to the licence server.</summary>
    public enum NetworkQuality
    {
        High,
        Low,
        Poor
    }
}
