/*
 * Exposes a read-only TContact for the implementing object.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasContact
    {
        #region Properties

        TContact Contact { get; }

        #endregion Properties
    }
}
