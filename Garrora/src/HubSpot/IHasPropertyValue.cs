/*
 * Requires a single settable string property named value, in lower case.
 */
namespace Garrora.HubSpot
{
    public interface IHasPropertyValue
    {
        #region Properties

        string value { get; set; }

        #endregion Properties
    }
}
