/*
 * Remote licence outcomes, fixed from Unknown 0 to ExpiredButOK 4.
 */
using Garrora.Data;

namespace Garrora.Activations
{
    public enum eRemoteLicenceResponseCode
    {
        Unknown = 0,
        OK = 1,
        Error = 2,
        Expired = 3,
        ExpiredButOK = 4
    }

}
