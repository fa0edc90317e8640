/*
 * Message channels, numbered explicitly from Unknown 0 to MSTeams 6.
 */
using Garrora;
using Garrora.Data;
using Garrora.Components;

namespace Garrora
{
    public enum eMessageTransport
    {
        Unknown = 0,
        SMS = 1,
        SMTP = 2,
        Internal = 3,
        Outlook=4,
		MSGraph=5,
		MSTeams=6
    }

}
