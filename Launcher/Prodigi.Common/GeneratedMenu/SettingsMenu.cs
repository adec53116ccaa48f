using System.Collections.Generic;
using Zaltaria.GeneratedSettings;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Resources;

namespace Zaltaria.GeneratedMenu
{
    /// <summary>
    /// The items of the launcher's settings menu, in display order.
    /// </summary>
    public static class SettingsMenu
    {
        /// <summary>New items on each call: a picker keeps its current value in its setting.</summary>
        public static List<BaseMenuItem> CreateItems() => new()
        {
            new IntPickerSettingMenuItem(MenuItemKeys.SETTING_screen_brightness, () => Common.menu_screen_brightness,
                new Setting(Settings.prodigi_screen_brightness, 100, 0, 100), 10),
            new IntPickerSettingMenuItem(MenuItemKeys.SETTING_cursor_size, () => Common.menu_cursor_size,
                new Setting(Settings.prodigi_cursor_size, 1, 1, 15), 1),
            new ActionMenuItem(MenuItemKeys.ACTION_save_support_information, () => Common.menu_save_support_information),
            new ActionMenuItem(MenuItemKeys.ACTION_send_crash_logs, () => Common.menu_send_crash_logs),
        };
    }
}
