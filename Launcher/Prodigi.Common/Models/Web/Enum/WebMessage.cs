namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Enum
{
    /// <summary>Messages the embedded pages post to the program (as JSON strings of these names).</summary>
    public enum WebMessage
    {
        // Licence agreement page.
        EnableAccept,
        FocusNext,
        FocusPrevious,
        FocusWebView,

        // Sign-in pages of the licence server.
        AccountCreated,
        GoToSignInPage,
        SendPasswordResetLink,
        LoginWithEmailAndPassword,
        LogWithProvider
    }
}
