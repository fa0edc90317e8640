/*
 * Newtonsoft.Json models for a route-planning JSON response; each JsonProperty names the key its
 * property binds to. A response holds geocoded waypoints, routes and a status string. Each route
 * holds legs, and each leg holds steps. Distance and duration share a text-plus-integer pair, and
 * locations are latitude and longitude doubles.
 */
using Garrora.Mapping.JsonModels.DirectionsResponseJsonTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Garrora.Mapping.JsonModels
{
    /// <summary>
    /// Top-level object; Status is kept as the raw string from the response.
    /// </summary>
    public class DirectionsResponse
    {
        [JsonProperty("geocoded_waypoints")]
        public IList<GeocodedWaypoint> GeocodedWaypoints { get; set; }

        [JsonProperty("routes")]
        public IList<Route> Routes { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

    
    }


}

namespace Garrora.Mapping.JsonModels.DirectionsResponseJsonTypes
{
    /// <summary>
    /// The two corners of the box that contains a route.
    /// </summary>
    public class Bounds
    {
        [JsonProperty("northeast")]
        public Location Northeast { get; set; }

        [JsonProperty("southwest")]
        public Location Southwest { get; set; }

       
    }
    /// <summary>
    /// Holds a display text alongside its integer value; legs and steps use it for both distance
    /// and duration.
    /// </summary>
    public class KeyIntPair
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }

    }
    /// <summary>
    /// A single point, with latitude and longitude as doubles.
    /// </summary>
    public class Location
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }

        [JsonProperty("lng")]
        public double Lng { get; set; }

    }
    /// <summary>
    /// The geocoding result for one requested waypoint; Types lists its category strings as given.
    /// </summary>
    public class GeocodedWaypoint
    {
        [JsonProperty("geocoder_status")]
        public string GeocoderStatus { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("types")]
        public IList<string> Types { get; set; }

    }
    /// <summary>
    /// One stretch of a route between two waypoints, with its own addresses, locations and steps.
    /// </summary>
    public class Leg
    {
        [JsonProperty("distance")]
        public KeyIntPair Distance { get; set; }

        [JsonProperty("duration")]
        public KeyIntPair Duration { get; set; }

        [JsonProperty("end_address")]
        public string EndAddress { get; set; }

        [JsonProperty("end_location")]
        public Location EndLocation { get; set; }

        [JsonProperty("start_address")]
        public string StartAddress { get; set; }

        [JsonProperty("start_location")]
        public Location StartLocation { get; set; }

        [JsonProperty("steps")]
        public IList<Step> Steps { get; set; }

        /// <summary>
        /// These lists use object because their entries are not modelled further.
        /// </summary>
        [JsonProperty("traffic_speed_entry")]
        public IList<object> TrafficSpeedEntry { get; set; }

        [JsonProperty("via_waypoint")]
        public IList<object> ViaWaypoint { get; set; }

       
    }

    /// <summary>
    /// Points holds the path string exactly as received; it is not decoded here.
    /// </summary>
    public class Polyline
    {
        [JsonProperty("points")]
        public string Points { get; set; }

    }
    /// <summary>
    /// One route option: its bounding box, legs, summary line, warnings and an overview path.
    /// </summary>
    public class Route
    {
        [JsonProperty("bounds")]
        public Bounds Bounds { get; set; }

        [JsonProperty("copyrights")]
        public string Copyrights { get; set; }

        [JsonProperty("legs")]
        public IList<Leg> Legs { get; set; }

        [JsonProperty("overview_polyline")]
        public Polyline OverviewPolyline { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("warnings")]
        public IList<object> Warnings { get; set; }

        /// <summary>
        /// Holds integer positions giving the order in which the waypoints are visited.
        /// </summary>
        [JsonProperty("waypoint_order")]
        public IList<int> WaypointOrder { get; set; }

       
    }

    /// <summary>
    /// One instruction within a leg, with its own distance, duration, path and travel mode.
    /// </summary>
    public class Step
    {
        [JsonProperty("distance")]
        public KeyIntPair Distance { get; set; }

        [JsonProperty("duration")]
        public KeyIntPair Duration { get; set; }

        [JsonProperty("end_location")]
        public Location EndLocation { get; set; }

        /// <summary>
        /// Carries the instruction text with its HTML markup left in place.
        /// </summary>
        [JsonProperty("html_instructions")]
        public string HtmlInstructions { get; set; }

        [JsonProperty("polyline")]
        public Polyline Polyline { get; set; }

        [JsonProperty("start_location")]
        public Location StartLocation { get; set; }

        [JsonProperty("travel_mode")]
        public string TravelMode { get; set; }

        /// <summary>
        /// When the key is absent from the JSON, this stays null.
        /// </summary>
        [JsonProperty("maneuver")]
        public string Maneuver { get; set; }
    }
}
