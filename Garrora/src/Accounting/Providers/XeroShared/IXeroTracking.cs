/*
 * Read-only Xero tracking category: id, name, status, an Option string and its list of options.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.XeroShared
{
    public interface IXeroTracking
    {
        Nullable<Guid> Id { get; }
        string Name { get; }
        string Status { get; }
        string Option { get; }
        List<IXeroTrackingOption> Options { get; }
    }
}
