/*
 * Empty base class for client-side placeholder types; it declares no members.
 */
namespace Garrora.Data.ClientDummy
{
    public class ClientSideDummyBase
    {
    }
}
