/*
 * Requires a settable decimal Callout amount on the implementer.
 */
namespace Garrora.Interfaces
{
    public interface IHasCalloutCharge
    {
        #region Properties

        decimal Callout { get; set; }

        #endregion Properties
    }
}
