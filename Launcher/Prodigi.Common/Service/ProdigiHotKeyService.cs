/*
 * An empty settings helper, plus a hot-key switch that only stores its flag, which starts as
 * false.
 */
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

namespace Zaltaria.Prodigi.ProdigiCommon.Service
{
    public sealed class SettingsHelper : ISettingsHelper
    {
    }

    public sealed class ProdigiHotKeyService : IProdigiHotKeyService
    {
        public bool IsHotKeyExecutionAllowed { get; set; }
    }
}
