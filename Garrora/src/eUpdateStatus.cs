/*
 * Four update states: Unknown, a success value, Error404 and Error.
 */
using Garrora.Data;

namespace Garrora
{
    public enum eUpdateStatus
    {
        Unknown,
        OkAKAAsEverythingIsBloodyWellWorkingAtLastThankGod,
        Error404,
        Error
    }
}
