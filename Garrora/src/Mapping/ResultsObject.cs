/*
 * Plain classes whose lowercase names match the keys of a geocoding JSON response: results with
 * address components and a geometry location, plus a status.
 */
using System.Collections.Generic;

namespace Garrora.Mapping
{
    public class ResultsObject
    {
        public List<AddressComponentsObject> results { get; set; }
        public string status { get; set; }
    }

    public class GeometryObject
    {
        public LocationObject location { get; set; }
    }

    public class LocationObject
    {
        /// <summary>
        /// Latitude and longitude are held as strings here, so callers must parse them before using
        /// them as numbers.
        /// </summary>
        public string lat { get; set; }
        public string lng { get; set; }
    }

    public class AddressComponentsObject
    {
        public List<LocationRequestObject> address_components { get; set; }
        public GeometryObject geometry { get; set; }
    }

    public class LocationRequestObject
    {
        public string long_name { get; set; }
        public string short_name { get; set; }
    }
}
