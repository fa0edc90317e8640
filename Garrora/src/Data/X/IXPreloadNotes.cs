/*
 * Exposes a list of XNote records through a preload property.
 */
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public interface IXPreloadNotes
    {
        List<XNote> Notes_FORPRELOAD { get; }
    }
}
