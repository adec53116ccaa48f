using System.Threading.Tasks;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    /// <summary>
    /// Shows a status message of the authorization to the user, and speaks it when <paramref name="speak"/> is set.
    /// </summary>
    public delegate Task AuthenticationProgressDelegate(ReadableString message, bool speak);
}
