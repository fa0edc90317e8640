/*
 * Eleven server command values numbered zero to ten, from Server_SkynetGUID (the default) through
 * ServerAll and four lettered variants.
 */
#region Using
#endregion

namespace WelviMex
{
    #region eSkynetServerCommands

    public enum eSkynetServerCommands
    {
        Server_SkynetGUID,
        ServerName,
        ServerDate,
        ServerTemp,
        ServerDB,
        ServerMove,
        ServerAll,
        ServerAll_A,
        ServerAll_B,
        ServerAll_C,
        ServerAll_D
    }

    #endregion
}
