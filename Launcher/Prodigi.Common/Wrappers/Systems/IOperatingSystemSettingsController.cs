namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems
{
    /// <summary>
    /// The operating system's display settings: screen brightness (percent) and cursor size.
    /// </summary>
    public interface IOperatingSystemSettingsController
    {
        bool ChangingBrightnessSupported();

        int GetScreenBrightness();

        void SetScreenBrightness(int brightness);

        bool IsChangingCursorSizeSupported();

        int GetCursorSize();

        void SetCursorSize(int cursorSize);
    }
}
