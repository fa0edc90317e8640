/*
 * Exposes an ID, a modification date and a TOutlookEntry list, plus a settable
 * TOutlookSynchroniserItem reminder setting.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasOutlookEntries
    {
        #region Properties

        int ID { get; }

        List<TOutlookEntry> OutlookEntryIDs { get; }

        DateTime DateModified { get; }

        TOutlookSynchroniserItem.eReminderSetting ReminderSetting { get; set; }

        #endregion Properties
    }
}
