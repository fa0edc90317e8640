/*
 * Exposes sales enquiries as a read-only list of TIncidentItem.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasSalesEnquiries
    {
        #region Properties

        List<TIncidentItem> SalesEnquiries { get; }

        #endregion Properties
    }
}
