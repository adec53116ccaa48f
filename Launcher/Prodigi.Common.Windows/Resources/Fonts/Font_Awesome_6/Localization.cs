namespace Prodigi.Common.Windows.Resources.Fonts.Font_Awesome_6
{
    /// <summary>Fixed texts of the licence server's web pages that the sign-in window recognises.</summary>
    public static class Localization
    {
        /// <summary>Path part of the licence server's sign-up page.</summary>
        public static string Auth0_SignUp_RouteTemplate => "/signup";
    }
}
