using System.Drawing;

namespace Zaltaria.Prodigi.ProdigiCommon.Images.Icons
{
    /// <summary>
    /// The program's art. Blank placeholders: the logo is an empty SVG, the shortcut icon an empty
    /// 32x32 icon.
    /// </summary>
    public static class Icons
    {
        public static string logo_prodigi => "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"120\" viewBox=\"0 0 400 120\"/>";

        public static Icon prodigi_shortcut
        {
            get
            {
                using var bitmap = new Bitmap(32, 32);
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
