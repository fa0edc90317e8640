/*
 * Extends IBase with a read-only list of TQualificationItem entries.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasQualifications : IBase
    {
        List<TQualificationItem> Qualifications { get; }
    }
}
