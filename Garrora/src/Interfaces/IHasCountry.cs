/*
 * Holds a settable TCountry object and a separate settable CountryCode string.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasCountry
    {
        TCountry Country { get; set; }

        string CountryCode { get; set; }
    }
}
