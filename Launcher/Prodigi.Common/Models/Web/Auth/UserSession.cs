namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth
{
    /// <summary>The last session the licence server knows for this user.</summary>
    public sealed class UserSession
    {
        public UserInformation? UserInformation { get; set; }
    }

    public sealed class UserInformation
    {
        public string? Email { get; set; }
    }
}
