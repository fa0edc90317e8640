/*
 * Exposes a number, a title and optional start and end dates, all read-only.
 */
using System;

namespace Garrora.Interfaces
{
    public interface IHasHistory
    {
        #region Properties

        int Number { get; }

        Nullable<DateTime> StartDate { get; }

        Nullable<DateTime> EndDate { get; }

        string Title { get; }

        #endregion Properties
    }
}
