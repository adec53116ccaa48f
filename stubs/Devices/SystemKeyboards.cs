// Stand-in of the Windows touch keyboard (a device this machine does not have).
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    public sealed class SystemKeyboards : ISystemKeyboards
    {
        public void CloseTouchKeyboard() { }
    }
}
