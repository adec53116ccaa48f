namespace Zaltaria.GeneratedSettings
{
    /// <summary>
    /// Keys of the stored settings (the settings menu's part).
    /// </summary>
    public static partial class Settings
    {
        public const string prodigi_screen_brightness = "prodigi_screen_brightness";
        public const string prodigi_cursor_size = "prodigi_cursor_size";
    }
}
