/*
 * Exposes miscellaneous items through a read-only list typed as IMiscItem.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasMiscItems
    {
        #region Properties

        List<IMiscItem> Misc_As_IMiscItem { get; }
        
        #endregion Properties
    }
}
