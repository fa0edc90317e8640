/*
 * Exposes a PCNTypeWrapper.PCNTypeLookUp value named PCNLookUp.
 */
using Garrora.Utilities;

namespace Garrora.Interfaces
{
    public interface IIsCustomPCNType
    {
        #region Properties

        PCNTypeWrapper.PCNTypeLookUp PCNLookUp { get; }

        #endregion Properties
    }
}
