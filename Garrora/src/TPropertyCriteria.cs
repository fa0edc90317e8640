using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Garrora.Search;
using Garrora.Utilities;

namespace Garrora
{
    /// <summary>
    /// A part of a property condition: a group of parts or a single test of a property.
    /// </summary>
    [Serializable]
    public abstract class TPropertyCriteriaItemBase
    {
    }

    /// <summary>
    /// Parts joined by AND or OR. A hidden group is added by the program and not shown to users.
    /// </summary>
    [Serializable]
    public class TPropertyCriteriaGroup : TPropertyCriteriaItemBase
    {
        public TPropertyCriteriaGroup() : this(eSearchLogicOperator.AND)
        {
        }

        public TPropertyCriteriaGroup(eSearchLogicOperator logicOperator)
        {
            LogicOperator = logicOperator;
            Items = new List<TPropertyCriteriaItemBase>();
        }

        public List<TPropertyCriteriaItemBase> Items { get; set; }
        public eSearchLogicOperator LogicOperator { get; set; }
        public bool Hidden { get; set; }

        public int Count
        {
            get { return Items.Count; }
        }
    }

    /// <summary>
    /// A test of one property of a record (or of the record a sub-type property holds), or of
    /// its classification under a parent classification.
    /// </summary>
    [Serializable]
    public class TPropertyCriteriaItem : TPropertyCriteriaItemBase
    {
        public TPropertyCriteriaItem()
        {
        }

        public TPropertyCriteriaItem(string property, eSearchOperator searchOperator, object value)
        {
            Property = property;
            Operator = searchOperator;
            Value = value;
        }

        /// <summary>The name of the property tested.</summary>
        public string Property { get; set; }
        public Type PropertyType { get; set; }
        public eSearchOperator Operator { get; set; }
        public object Value { get; set; }
        public object Value2 { get; set; }

        /// <summary>When set, the test applies to the record held in SubPropertyName.</summary>
        public bool IsSubType { get; set; }
        public string SubPropertyName { get; set; }

        /// <summary>For classification tests: the parent classification and the value looked for.</summary>
        public int ParentClassificationValueID { get; set; }
        public int ClassificationValueID { get; set; }
        public Type ClassificationType { get; set; }

        public TPropertyDescriptor UnprocessedFieldDescriptor { get; set; }
    }

    /// <summary>
    /// The properties of a record type that conditions can test: its public readable properties.
    /// </summary>
    public class TPropertyDescriptorList
    {
        public TPropertyDescriptorList(PCNTypeWrapper typeWrapper)
        {
            PropertyDescriptors = typeWrapper.BaseType == null
                ? new List<TPropertyDescriptor>()
                : typeWrapper.BaseType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .Select(p => new TPropertyDescriptor(p.Name))
                    .ToList();
        }

        public List<TPropertyDescriptor> PropertyDescriptors { get; private set; }
    }
}
