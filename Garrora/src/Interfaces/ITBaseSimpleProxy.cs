/*
 * Takes a TBase-derived object and returns an updated object of the same type T.
 */
using Garrora;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface ITBaseSimpleProxy<T>
        where T : TBase
    {
        T UpdateTBaseObject(T tBase);
    }
}
