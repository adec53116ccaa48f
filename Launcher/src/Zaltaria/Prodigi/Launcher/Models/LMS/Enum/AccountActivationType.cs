namespace Zaltaria.Prodigi.Launcher.Models.LMS.Enum
{
    /// <summary>Sign in to an existing account, or activate a new one.</summary>
    public enum AccountActivationType
    {
        SignIn,
        Activation
    }
}
