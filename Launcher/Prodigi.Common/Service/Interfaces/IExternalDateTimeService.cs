using System;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    /// <summary>The current time as an outside time server tells it, so the local clock cannot move it.</summary>
    public interface IExternalDateTimeService
    {
        /// <summary>Throws when the time server cannot be reached or gives no date.</summary>
        Task<DateTime> GetCurrentUtcDateFromServerAsync();
    }
}
