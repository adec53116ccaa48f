// Stand-in of the Windows touch keyboard (a device this machine does not have).
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    /// <summary>
    /// Keeps whether the keyboard is shown.
    /// </summary>
    public sealed class SystemKeyboards : ISystemKeyboards
    {
        public bool IsTouchKeyboardOpen { get; private set; }

        public void CloseTouchKeyboard() => IsTouchKeyboardOpen = false;
    }
}
