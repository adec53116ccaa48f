namespace Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Licenses
{
    /// <summary>The current subscription as the licence server describes it.</summary>
    public sealed class LicenseDto
    {
        public string? EntitlementId { get; set; }
    }
}
