using Zaltaria.Prodigi.Launcher.Models.LMS.Enum;

namespace Zaltaria.Prodigi.Launcher.Models.LMS
{
    /// <summary>What the user gives to activate a licence: the code and the account's email.</summary>
    public sealed class ActivationInfo
    {
        public string ActivationCode { get; set; }
        public string Email { get; set; }
        public AccountActivationType AccountActivationType { get; set; }
    }
}
