/*
 * Plain data holders for a lookup helper window: items pairing display text with an integer ID,
 * settings for each lookup control, and input and result containers that carry lists of lookup
 * values.
 */
using Garrora.CertificateBuilder.Core.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Windows;

namespace NorvaRo.HelperWindow.Lookup
{
    public class LookupItemModel
    {
        public string Display { get; set; }
        public int ID { get; set; }
    }

    public class ControlLookupInfo
    {
        public string DBObjectType { get; set; }
        public string SQLWhere { get; set; }
        public string DisplayMemberName { get; set; }
        public DBLookupControl LookupControl { get; set; }
    }

    public class LookupResult
    {
        public LookupResult()
        {
            // Starts as an empty list so callers can add values without a null check, though the
            // public setter can still replace it.
            Values = new List<LookupValue>();
        }
        public List<LookupValue> Values { get; set; }
        public bool EditAddress;
        public int PrimaryStepServerID { get; set; }
        public string PrimaryStepDisplayName { get; set; }
    }

    public class LookupInput
    {
        public LookupInput()
        {
            // Same empty-list start as the result container.
            Values = new List<LookupValue>();
        }
        public List<LookupValue> Values { get; set; }
    }
}
