/*
 * One read-only tracking category option: id, name and status.
 */
using System;

namespace Garrora.Accounting.Providers.XeroShared
{
    public interface IXeroTrackingOption
    {
        Nullable<Guid> Id { get; }
        string Name { get; }
        string Status { get; }
    }
}
