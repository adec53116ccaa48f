namespace Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Custom
{
    /// <summary>Names of the parameters the program adds to the licence server's pages.</summary>
    public static class JsonProperty
    {
        public const string EmailPrefilled = "email_prefilled";
    }
}
