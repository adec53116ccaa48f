// Texts of the launcher's sign-in. LQTag (Zaltaria.Prodigi.Launcher.Constants.LQTag) marks where a network-quality label goes.
namespace Zaltaria.Resources.Launcher
{
    public static class authentication
    {
        public static string DisplayString => "Sign in";
    }

    public static class authentication_timeout
    {
        public static string DisplayString => "The licence server did not answer{LQ}. Please try again later.";
    }

    public static class login_with_bad_network_quality
    {
        public static string DisplayString => "Your network connection is weak{LQ}. Signing in may take longer.";
    }
}
