/*
 * Describes one searchable field: its spec, names, type and display label. A shallow copy lets a
 * classification-specific variant be built from a shared template.
 */
using System;

namespace Garrora.Search
{
    [Serializable()]
    public class TFieldDescriptor
    {
        public string fieldSpec;
        public string FQFieldName;
        public string FieldName;
        public string AliasedTableName;

        public Type FieldType;
        public bool IsTEXT;
        public string DisplayName;
        

        [NonSerialized]
        public Data.TClassification Classification;

        public string DropDownSpec;
        public bool isDefault;

        public override string ToString()
        {
            return DisplayName;
        }

        public TFieldDescriptor Clone()
        {
            // MemberwiseClone copies fields shallowly. Callers then replace DisplayName and
            // Classification on the copy only.
            return (TFieldDescriptor)(this.MemberwiseClone());
        }
    }
}
