/*
 * Holds a settable decimal tax rate, a read-only unrounded tax amount and a read-only total.
 */
namespace Garrora.Interfaces
{
    public interface IHasTaxRate
    {
        #region Properties

        decimal TaxRate { get; set; }

        decimal TaxAmountNotRounded { get; }

        decimal Total { get; }

        #endregion Properties
    }
}
