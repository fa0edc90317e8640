/*
 * Holds a settable sales process ID and a TSalesProcess, plus a nullable completion percentage and
 * a TActionListItem status.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasSalesProcess
    {
        #region Properties

        int SalesProcessID { get; set; }

        TSalesProcess SalesProcess { get; set; }

        int? SalesProcessCompletePercent { get; }

        TActionListItem SalesProcessStatus { get; }

        #endregion Properties
    }
}
