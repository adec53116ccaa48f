/*
 * Menu texts; the first four name SettingsMenu's items through lambdas, so each lookup gives a new
 * ReadableString whose spoken text matches its display.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Resources
{
    public static partial class Common
    {
        public static ReadableString menu_screen_brightness => "Screen brightness";
        public static ReadableString menu_cursor_size => "Cursor size";
        public static ReadableString menu_save_support_information => "Save support information to the desktop";
        public static ReadableString menu_send_crash_logs => "Send crash logs";
        public static ReadableString menu_action_done => "Done";
        public static ReadableString menu_action_failed => "Failed";
    }
}
