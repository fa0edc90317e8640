/*
 * Plain data types for a Xero tracking category and its options, whose setters are internal so
 * only this assembly fills them. A category carries both its list of options and a single chosen
 * Option name.
 */
using Garrora.Accounting.Providers.XeroShared;
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroTracking : IXeroTracking
    {
        public Guid? Id { get; internal set; }
        public string Name { get; internal set; }
        public string Status { get; internal set; }
        public string Option { get; internal set; }
        public List<IXeroTrackingOption> Options { get; internal set; }
    }

    public class XeroTrackingOption : IXeroTrackingOption
    {
        public Guid? Id { get; internal set; }
        public string Name { get; internal set; }
        public string Status { get; internal set; }
    }
}
