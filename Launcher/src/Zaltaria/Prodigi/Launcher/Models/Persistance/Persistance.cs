// The services of the support reports import this namespace; the stored entities they use (CrashLog, InstalledDLL,
// InstalledTtsVoice) are shared with the other applications and live in Zaltaria.Prodigi.Common.Models.Persistances.
namespace Zaltaria.Prodigi.Launcher.Models.Persistance
{
}
