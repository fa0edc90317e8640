/*
 * Returns a default DateTime given the caller's current time.
 */
using System;

namespace Garrora.Interfaces
{
    public interface IHasDefaultDate
    {
        DateTime GetDefaultDate(DateTime now);
    }
}
