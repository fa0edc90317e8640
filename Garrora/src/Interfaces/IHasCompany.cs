/*
 * Exposes a read-only TCompany for the implementing object.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasCompany
    {
        #region Properties

        TCompany Company { get; }

        #endregion Properties
    }
}
