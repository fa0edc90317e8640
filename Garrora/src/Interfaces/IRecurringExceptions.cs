/*
 * Exposes a read-only property holding a list of diary exceptions.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IRecurringExceptions
    {
        List<TDiaryException> Exceptions { get; }
    }
}
