/*
 * Plain data holder with the same members as Property in Contacts.cs, filled by setting or
 * deserializing its public properties.
 */
using System.Collections.Generic;

namespace Garrora.HubSpot
{
    public class Company
    {
        public string name { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        public string groupName { get; set; }
        public string type { get; set; }
        public string fieldType { get; set; }
        public bool formField { get; set; }
        public int displayOrder { get; set; }
        public List<object> options { get; set; }
    }
}
