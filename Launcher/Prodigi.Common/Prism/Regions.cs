namespace Zaltaria.Prodigi.ProdigiCommon.Prism
{
    /// <summary>
    /// Names of the main window's regions.
    /// </summary>
    public static class Regions
    {
        public const string MAIN_REGION = "MainRegion";
        public const string BANNER_REGION = "BannerRegion";
    }
}
