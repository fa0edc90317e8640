/*
 * Merge state of a parent object: a read-only QueuedReverse flag and a settable UpdatedFromMerge
 * flag.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IMergeableParentObject
    {
        bool QueuedReverse { get; }
        bool UpdatedFromMerge { get; set; }
    }
}
