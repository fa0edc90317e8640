/*
 * Exposes a single read-only DateTime named AbsentDate.
 */
using System;

namespace Garrora.Interfaces
{
    public interface IAbsent
    {
        #region Properties

        DateTime AbsentDate { get; }

        #endregion Properties
    }
}
