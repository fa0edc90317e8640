/*
 * Requires a settable decimal CommissionRate on the implementer.
 */
namespace Garrora.Interfaces
{
    public interface IHasCommissionRate
    {
        #region Properties

        decimal CommissionRate { get; set; }

        #endregion Properties
    }
}
