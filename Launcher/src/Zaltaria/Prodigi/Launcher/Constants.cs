namespace Zaltaria.Prodigi.Launcher
{
    public static partial class Constants
    {
        /// <summary>Placeholder in sign-in texts where a network-quality label may go.</summary>
        public const string LQTag = "{LQ}";
    }
}
