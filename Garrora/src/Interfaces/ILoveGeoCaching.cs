/*
 * COM-visible callback that receives a geocoded latitude and longitude, as doubles, for an address
 * ID.
 */
using System.Runtime.InteropServices;

namespace Garrora.Interfaces
{
    [ComVisibleAttribute(true)]
    public interface ILoveGeoCaching
    {
        #region Methods (1)

        void GeocodeCacheCallback(int addressId, double lat, double lng);

        #endregion Methods
    }
}
