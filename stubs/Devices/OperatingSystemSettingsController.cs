// Stand-in of the display's settings (screen brightness and cursor size are a device this
// machine does not drive): it keeps the values it is given and says both can be changed.
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    public sealed class OperatingSystemSettingsController : IOperatingSystemSettingsController
    {
        private int _screenBrightness = 100;
        private int _cursorSize = 1;

        public bool ChangingBrightnessSupported() => true;

        public int GetScreenBrightness() => _screenBrightness;

        public void SetScreenBrightness(int brightness)
        {
            _screenBrightness = brightness;
            NLogger.Debug($"Screen brightness set to {_screenBrightness}");
        }

        public bool IsChangingCursorSizeSupported() => true;

        public int GetCursorSize() => _cursorSize;

        public void SetCursorSize(int cursorSize)
        {
            _cursorSize = cursorSize;
            NLogger.Debug($"Cursor size set to {_cursorSize}");
        }
    }
}
