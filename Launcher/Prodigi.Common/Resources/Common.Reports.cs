/*
 * Version lines for the about report; each text is a string literal turned into a ReadableString,
 * and its {0} slot is a format placeholder for a version number.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Resources
{
    public static partial class Common
    {
        public static ReadableString about_tts_version => "Text-to-speech engine version {0}";

        public static ReadableString about_ocr_version => "Text recognition engine version {0}";
    }
}
