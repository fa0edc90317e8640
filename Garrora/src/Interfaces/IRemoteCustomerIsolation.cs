/*
 * Decides whether a company ID is allowed under remote customer isolation, returning a bool.
 */
namespace Garrora.Interfaces
{
    public interface IRemoteCustomerIsolation
    {
        bool RemoteCustomerIsolationAllow(int companyID);
    }
}
