/*
 * A read-only view of a maintenance contract. Its start and end dates are nullable, so either one
 * may be absent.
 */
using System;

namespace Garrora.MaintenanceInterfaces
{
    public interface IMaintenanceContract
    {
        DateTime? StartDate { get; }
        DateTime? EndDate { get; }
        int CompanyID { get; }
        string Prefix { get; }
        string CustomerReference { get; }
        string Description { get; }
        int ContactID { get; }
        int ContractNumber { get; }
        Boolean SuspendContract { get; }
    }
}
