/*
 * Keys that identify the launcher's settings menu items; SettingsMenu passes them to each item,
 * and action items are looked up by them.
 */
namespace Zaltaria.GeneratedMenu
{
    /// <summary>
    /// Keys of the menu items.
    /// </summary>
    public static class MenuItemKeys
    {
        public const string SETTING_screen_brightness = "SETTING_screen_brightness";
        public const string SETTING_cursor_size = "SETTING_cursor_size";
        public const string ACTION_save_support_information = "ACTION_save_support_information";
        public const string ACTION_send_crash_logs = "ACTION_send_crash_logs";
    }
}
