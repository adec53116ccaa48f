namespace Zaltaria.Prodigi.ProdigiCommon.Models.Apps
{
    /// <summary>An application the licence authorizes, named by its package.</summary>
    public class AppBase
    {
        public string PackageName { get; set; }
    }
}
