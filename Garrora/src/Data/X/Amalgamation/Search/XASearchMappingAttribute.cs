/*
 * Attribute pairing a type with a field name; AllowMultiple lets one field carry a separate
 * pairing for each of several types.
 */
using System;

namespace Garrora.Data.X.Amalgamation.Search {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]    
    public class XASearchMappingAttribute : Attribute {
        public Type Type { get; private set; }
        public string FieldName { get; private set; }
        public XASearchMappingAttribute(Type t, string fieldname) {
            Type = t;
            FieldName = fieldname;
        }

    }
}
