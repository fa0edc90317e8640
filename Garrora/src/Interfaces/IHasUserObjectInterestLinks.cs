/*
 * Exposes an ID, flags for enabling reminders and reminding all users, TUserObjectInterestLink
 * entries and an eReminderSource, all read-only.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasUserObjectInterestLinks
    {
        #region Properties

        int ID { get; }

       bool EnableReminders { get; }

       bool RemindAllUsers { get; }

       List<TUserObjectInterestLink> UserObjectInterestLinks { get; }

       eReminderSource ReminderSource { get; }

        #endregion Properties
    }
}
