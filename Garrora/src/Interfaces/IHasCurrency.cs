/*
 * Exposes both a TCurrency object and an integer CurrencyID.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasCurrency
    {
        TCurrency Currency { get; }

        int CurrencyID { get; }
    }
}
