using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data.X;
using System.Windows.Forms;
using Garrora.Utilities;
using System.Data;
using System.Collections;
using System.Xml.Serialization;
using Core.Exceptions;

namespace Garrora.ReportClasses
{
    #region Charting

    /// <summary>
    /// Holds a set of informational values about each property series, for building a Timeline Chart.
    /// </summary>
    [Serializable]
    public class SeriesInfoValue
    {
        /// <summary>
        /// Boolean As a string representation of type
        /// </summary>
        public string PropertyTypeName { get; set; }
        /// <summary>
        /// Boolean As an actual type reference
        /// </summary>
        [XmlIgnore]
        public Type PropertyType
        {
            // Nullable names are special-cased because Type.Name for Nullable<decimal> is
            // "Nullable`1", which cannot be rebuilt by name.
            get
            {
                try
                {
                    if (PropertyTypeName == "decimal?")
                    {
                        return typeof(decimal?);
                    }
                    else if (PropertyTypeName == "int?")
                    {
                        return typeof(int?);
                    }
                    else if (PropertyTypeName == "float?")
                    {
                        return typeof(float?);
                    }
                    else if (PropertyTypeName == "double?")
                    {
                        return typeof(double?);
                    }
                    // Other names are resolved as "System.<Name>", for example "Int32" becomes
                    // System.Int32. A type outside the System namespace resolves to null.
                    return Type.GetType("System." + PropertyTypeName);
                }
                catch
                {
                    return null;
                }
            }
            // This stores a short name instead of the Type so the class can be XML serialised;
            // PropertyType itself is ignored by XmlSerializer.
            set
            {
                if (value == typeof(decimal?))
                {
                    PropertyTypeName = "decimal?";
                }
                else if (value == typeof(int?))
                {
                    PropertyTypeName = "int?";
                }
                else if (value == typeof(float?))
                {
                    PropertyTypeName = "float?";
                }
                else if (value == typeof(double?))
                {
                    PropertyTypeName = "double?";
                }
                else
                {
                    // Passing a null type throws here, because value.Name is read without a check.
                    PropertyTypeName = value.Name;
                }
            }
        }
        /// <summary>
        /// The property type name (including Aggregate Function Prefix).
        /// </summary>
        public string PropertyName { get; set; }
        /// <summary>
        /// Description of the property, to display in the source list
        /// </summary>
        public string PropertyDesc { get; set; }
        /// <summary>
        /// Builds a descriptive string that includes the Aggregate Function label in the Description
        /// </summary>
        [XmlIgnore]
        public string PropertyDescription
        {
            get
            {
                if (AggregateFunction != Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.None)
                {
                    // For example, SUM with a description "Quantity" shows as "SUM(Quantity)".
                    return AggregateFunction.ToString() + "(" + PropertyDesc + ")";
                }
                return PropertyDesc;
            }
        }
        /// <summary>
        /// Aggregate Function
        /// </summary>
        public PropertyContainer.eAggregateFunctionType AggregateFunction { get; set; }

        /// <summary>
        /// Boolean
        /// </summary>
        public bool Include;

        /// <summary>
        /// Constructor
        /// </summary>
        public SeriesInfoValue()
        {
            // A parameterless construction, as used by deserialisation, includes the series by
            // default. The other constructor leaves Include false until AddSeries sets it.
            Include = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertytype">Type of the property being added</param>
        /// <param name="propertyname">Name of the property being added</param>
        /// <param name="propertydesc">Description of the property being added</param>
        /// <param name="aggFunc">Aggregate Function</param>
        public SeriesInfoValue(Type propertytype, string propertyname, string propertydesc, PropertyContainer.eAggregateFunctionType aggFunc)
        {
            AggregateFunction = aggFunc;
            this.PropertyType = propertytype;
            this.PropertyName = propertyname;
            this.PropertyDesc = propertydesc;
        }
    }

    /// <summary>
    /// Holds a set of informational values about each property series, for building a Timeline Chart.
    /// </summary>
    [Serializable]
    public class SeriesInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SeriesInfo()
        {
            SeriesValues = new List<SeriesInfoValue>();
        }

        /// <summary>
        /// Gets a list of series values to chart.
        /// </summary>
        public List<SeriesInfoValue> SeriesValues;

        /// <summary>
        /// Add Values to the SeriesInfo
        /// </summary>
        /// <param name="pc">PropertyContainer</param>
        /// <param name="aggfunc">Aggregate Function</param>
        /// <param name="include">Boolean</param>
        public void AddSeries(PropertyContainer pc, PropertyContainer.eAggregateFunctionType aggfunc, bool include) 
        {
            // Check it's a valid type
            if (ChartDataBuilderBase.ValueTypeSupported(pc.PropertyType))
            {
                SeriesInfoValue si = new SeriesInfoValue(pc.PropertyType, pc.PropertyName, pc.Description, aggfunc);
                si.Include = include;
                SeriesValues.Add(si);
            }
        }

    }
    #endregion

    #region Aggregate Property Classes
    /// <summary>
    /// Non-Generic Holder class for XReportSuperObjectAggregatePropertyContainer&lt;T&gt;, because
    /// you can't search for instances of a generic Type.
    /// </summary>
    public abstract class XReportSuperObjectAggregateContainerBase
    {
        /// <summary>
        /// This is a stubb that passes a request back up the Generic line for XReportSuperObjectAggregatePropertyContainer&lt;T&gt;
        /// (as required by the TypeDescriptor subsystem) that it make an instance of itself.
        /// </summary>
        /// <param name="typeDescriptor">Type to make descriptors of</param>
        /// <returns></returns>
        public abstract XReportAggregateTypeDescriptorBase MakeDescriptor(ICustomTypeDescriptor typeDescriptor);

        /// <summary>
        /// Gets the Underlying GroupingResults list, in a non-generic way
        /// </summary>
        /// <returns>Groupings</returns>
        public abstract GroupingResultListBase GetNonGenericResultsList();

    }
    /// <summary>
    /// Class intended for returning as a specialised LINQ query result from DataManager attempting to provide a source for
    /// XReportAggregatePropertyProvider.
    /// </summary>
    /// <typeparam name="T">Base type that underlies the XReportSuperObjectAggregatePropertyContainer eg. XReportSuperObjectAggregatePropertyContainer&lt;LINE&gt;</typeparam>
    [TypeDescriptionProvider(typeof(XReportAggregatePropertyProvider_NonGeneric))]
    public class XReportSuperObjectAggregatePropertyContainer<T> : XReportSuperObjectAggregateContainerBase where T : IXSummaryReport, new()
    {
        /// <summary>
        /// Returned result from your custom LINQ query
        /// </summary>
        public GroupingResultList<T> GroupingResults { get; private set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="groupingResults">Returned result from your custom LINQ query</param>
        public XReportSuperObjectAggregatePropertyContainer(GroupingResultList<T> groupingResults)
        {
            // The list is kept by reference, so groupings or columns added to it later still show
            // up in the descriptors built afterwards.
            GroupingResults = groupingResults;
        }

        /// <summary>
        /// Make Descriptor Instance
        /// </summary>
        /// <param name="typeDescriptor">Type to make descriptors of</param>
        /// <returns></returns>
        public override XReportAggregateTypeDescriptorBase MakeDescriptor(ICustomTypeDescriptor typeDescriptor)
        {
            // The descriptor carries the generic type argument, which the non-generic provider
            // cannot supply itself.
            return new XReportAggregateTypeDescriptor<T>(typeDescriptor);
        }

        /// <summary>
        /// Get the GroupingResults without caring what CLR type our <see cref="GroupingResults"/> property really is:
        /// </summary>
        /// <returns>The GroupingResults</returns>
        public override GroupingResultListBase GetNonGenericResultsList()
        {
            return GroupingResults;
        }
    }

    /// <summary>
    /// Provider for Aggregate Properties
    /// </summary>
    public class XReportAggregatePropertyProvider_NonGeneric : TypeDescriptionProvider
    {
        /// <summary>
        /// Base TypeDescriptionProvider
        /// </summary>
        protected TypeDescriptionProvider _baseProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        public XReportAggregatePropertyProvider_NonGeneric()
        {
            // The base provider is taken from the non-generic base class rather than from this
            // attributed class, so asking for it does not loop back into this provider.
            _baseProvider = TypeDescriptor.GetProvider(typeof(XReportSuperObjectAggregateContainerBase));
        }

        /// <summary>
        /// Get Type Descriptor for the passed type / instance.
        /// </summary>
        /// <param name="objectType">objectType</param>
        /// <param name="instance">instance</param>
        /// <returns></returns>
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // If this provider is being asked to create a descriptor for a type other than our own type, create it from our other base ... (most likely, this is the base type - XReportSuperObjectAggregatePropertyContainer&lt;T&gt;)
            XReportAggregateTypeDescriptorBase td = null;
            // For any instance that is not a container, including a type-only request with a null
            // instance, this falls back to the base provider's descriptor.
            if (instance is XReportSuperObjectAggregateContainerBase)
            {
                td = ((XReportSuperObjectAggregateContainerBase)instance).MakeDescriptor(_baseProvider.GetTypeDescriptor(objectType));
                // Aggregate columns must be attached before the descriptor is returned, because
                // GetProperties reads them.
                td.SetAggregatePropertyContainers((XReportSuperObjectAggregateContainerBase)instance);
            }
            if (td == null)
                return _baseProvider.GetTypeDescriptor(objectType, instance);
            return td;
        }
    }

    /// <summary>
    /// Property Descriptor for Aggregate Properties
    /// </summary>
    /// <typeparam name="T">Underlying Base type for the Aggregates</typeparam>
    public class XReportAggregatePropertyDescriptor<T> : PropertyDescriptor where T : IXSummaryReport, new()
    {
        #region Constructors
        private string _propertyName;
        private Type _propertyType;
        private List<PropertyContainer> _aggregateProps;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aggregateProps">Aggregate Properties</param>
        /// <param name="propertyName">Property Name</param>
        /// <param name="propertyType">Property Type</param>
        /// <param name="attributes">Property Attributes</param>
        public XReportAggregatePropertyDescriptor(List<PropertyContainer> aggregateProps, string propertyName, Type propertyType, Attribute[] attributes)
            : base(propertyName, attributes)
        {
            _aggregateProps = aggregateProps;
            _propertyName = propertyName;
            _propertyType = propertyType;
        }

        /// <summary>
        /// Is Browsable
        /// </summary>
        #endregion
        public override bool IsBrowsable { get { return true; } }

        /// <summary>
        /// Always Serialize
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Set Value is a NO-OP
        /// </summary>
        /// <param name="component">component</param>
        /// <param name="value">value</param>
        public override void SetValue(object component, object value)
        {

        }

        /// <summary>
        /// Reset Value (NO OP)
        /// </summary>
        /// <param name="component">component</param>
        public override void ResetValue(object component)
        {

        }

        /// <summary>
        /// Get Hash Code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Get Value
        /// </summary>
        /// <param name="component">component</param>
        /// <returns></returns>
        public override object GetValue(object component)
        {
            XReportSuperObjectAggregateContainerBase container = component as XReportSuperObjectAggregateContainerBase;
            if (container != null)
            {
                // The descriptor's name, such as "SUM_Qty", is passed on unchanged and parsed back
                // into a function and a property by GroupingResultList.GetValue.
                return container.GetNonGenericResultsList().GetValue(_propertyType, _propertyName);
            }
            // Provide one for the Designer
            if (_propertyType == null)
                return null;

            // Without a container, a design surface still gets a typed default value: 0 for int,
            // and null for nullable types.
            return Activator.CreateInstance(_propertyType);
        }

        /// <summary>
        /// Can Reset Value
        /// </summary>
        /// <param name="component">component</param>
        /// <returns></returns>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Property Type
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                return _propertyType;
            }
        }

        /// <summary>
        /// Is ReadOnly
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Component Type
        /// </summary>
        public override Type ComponentType
        {
            get
            {
                // The component type is the generic container, matching the type the provider
                // hands out descriptors for.
                return typeof(XReportSuperObjectAggregatePropertyContainer<T>);
            }
        }

    }

    /// <summary>
    /// TypeDescriptor for Aggregate Object
    /// </summary>
    public abstract class XReportAggregateTypeDescriptorBase : CustomTypeDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">TypeDescriptor of Parent</param>
        public XReportAggregateTypeDescriptorBase(ICustomTypeDescriptor parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Settor for Aggregate Property Containers
        /// </summary>
        /// <param name="aggregatePropertyContainers">Property Containers</param>
        public abstract void SetAggregatePropertyContainers(XReportSuperObjectAggregateContainerBase aggregatePropertyContainers);

        /// <summary>
        /// PropertyContainers
        /// </summary>
        protected List<PropertyContainer> _AggregatePropertyContainers
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Type Descriptor for Aggregate Object
    /// </summary>
    /// <typeparam name="T">Underlying Base Type</typeparam>
    public class XReportAggregateTypeDescriptor<T> : XReportAggregateTypeDescriptorBase where T : IXSummaryReport, new()
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">TypeDescriptor of Parent</param>
        public XReportAggregateTypeDescriptor(ICustomTypeDescriptor parent)
            : base(parent)
        {

        }

        /// <summary>
        /// Get PropertyDescriptorCollection
        /// </summary>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties()
        {
            return GetPropertiesImpl(base.GetProperties());
        }

        /// <summary>
        /// Get Typed PropertyDescriptorCollection
        /// </summary>
        /// <param name="attributes">Attributes</param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetPropertiesImpl(base.GetProperties(attributes));
        }

        /// <summary>
        /// Set AggregatePropertyContainers
        /// </summary>
        /// <param name="aggregatePropertyContainers"></param>
        public override void SetAggregatePropertyContainers(XReportSuperObjectAggregateContainerBase aggregatePropertyContainers)
        {
            // The cast assumes the container was built with the same T as this descriptor, which
            // MakeDescriptor ensures. SelectedAggregateColumns may be null, and that is handled in
            // GetPropertiesImpl.
            _AggregatePropertyContainers = ((XReportSuperObjectAggregatePropertyContainer<T>)aggregatePropertyContainers).GroupingResults.SelectedAggregateColumns;
        }

        /// <summary>
        /// Implementation class for handling GetProperties calls.
        /// </summary>
        /// <param name="pdc">Base PropertyDescriptorCollection</param>
        /// <returns>A new PropertyDescriptorCollection</returns>
        public PropertyDescriptorCollection GetPropertiesImpl(PropertyDescriptorCollection pdc)
        {
            // The real properties are copied first and the aggregate columns are appended after
            // them, so grids list them after the ordinary fields.
            List<PropertyDescriptor> pdl = new List<PropertyDescriptor>(pdc.Count);

            foreach (PropertyDescriptor origPd in pdc)
            {
                pdl.Add(origPd);
            }

            // Aggregate Properties
            Attribute[] aggPropAttribs = new Attribute[] { };
            if(_AggregatePropertyContainers != null) {
                 foreach(PropertyContainer aggProp in _AggregatePropertyContainers) 
                 {
                     // Must name properties the way we would like them to be shown.
                     pdl.Add(new XReportAggregatePropertyDescriptor<T>(_AggregatePropertyContainers, aggProp.ActualColumnAggFunction.ToString() + "_" + aggProp.PropertyName, aggProp.PropertyType, aggPropAttribs));
                 }
            }

            // Return a new property descriptor collision built from the modifications we've made above...
            return new PropertyDescriptorCollection(pdl.ToArray());
        }
    }

    #endregion

    #region XXX
    /// <summary>
    /// Class for storing year and week together and among other things multi-sorting
    /// </summary>
    public class YearAndWeek
    {
        /// <summary>
        /// Gets and sets the year for this class
        /// </summary>
        public int Year { get; set; }
        /// <summary>
        /// Gets and sets the week corresponding to the year for this class
        /// </summary>
        public int Week { get; set; }
        /// <summary>
        /// Helper function to produce a displayable string.
        /// </summary>
        /// <returns>Year and Week with a space between.</returns>
        public override string ToString()
        {
            return this.Year.ToString() + " " + this.Week.ToString();
        }
    }
    #endregion

    /// <summary>
    /// Garrora Genericised Implementation of IComparer used for custom table sorting in Report Form by calling Sort()
    /// with an instance of this class began with specified column name to sort in string format.
    /// </summary>
    /// <typeparam name="T">Type to sort</typeparam>
    public class XGenericSummaryReportSorter<T> : IComparer<T> where T : XGenericSummaryReportBase
    {
        string colName = string.Empty;
        bool ascending = true;
        /// <summary>
        /// Builds new instance
        /// </summary>
        /// <param name="columnName">Column to sort by, case sensitive</param>
        /// <param name="asc">Sort ascending</param>
        public XGenericSummaryReportSorter(string columnName, bool asc)
        {
            colName = columnName;
            ascending = asc;
        }
        /// <summary>
        /// Implementation of IComparer interface method.
        /// </summary>
        /// <param name="x">First item</param>
        /// <param name="y">Second item</param>
        /// <returns>-1, 0 or 1 depending on whether the first is less than, equal or greater than the second</returns>
        public int Compare(T x, T y)
        {
            // Only x's list is checked for groupings. With no groupings, every pair compares as
            // equal, and a stable caller keeps its input order.
            if (x.GetAggContainer().GetNonGenericResultsList().GroupingSpecsAndValues.Count > 0)
            {
                // Are host objects specialised into Aggregate Results GroupingResultList<T>?
                GroupingResultListBase listx = x.GetAggContainer().GetNonGenericResultsList();
                GroupingResultListBase listy = y.GetAggContainer().GetNonGenericResultsList();

                // Grouping columns are matched by the grouping property's name; the column name
                // must match exactly, including case.
                int index = listx.GroupingSpecsAndValues.FindIndex(delegate(Tuple<XReportGroupingSpecBase, object> o) { return o.Item1.Property.Name == colName; });
                
                // Get Compare values
                IComparable vx = null;
                IComparable vy = null;
                if (index > -1)
                {
                    // Descending order is achieved by swapping the operands, not by negating the
                    // result, so nulls also move from first to last.
                    vx = ascending ?    listx.GroupingSpecsAndValues[index].Item2 as IComparable : listy.GroupingSpecsAndValues[index].Item2 as IComparable;
                    vy = ascending ?    listy.GroupingSpecsAndValues[index].Item2 as IComparable : listx.GroupingSpecsAndValues[index].Item2 as IComparable;
                }
                else
                {
                    // No Grouping Value - try get Property Value ...
                    vx = ascending ?    ThreadHelper.GetValue(x, colName) as IComparable : ThreadHelper.GetValue(y, colName) as IComparable;
                    vy = ascending ?    ThreadHelper.GetValue(y, colName) as IComparable : ThreadHelper.GetValue(x, colName) as IComparable;
                }

                // In ascending order a null value sorts before any non-null value, and two nulls
                // are equal.
                if (vx == null && vy == null)
                    return 0;
                else if (vx == null)
                    return -1;
                else if (vy == null)
                    return 1;
                else
                    return vx.CompareTo(vy);
            }
            return 0;
        }
    }

    /// <summary>
    /// Base of the X-layer summary report rows. An item with several classifications of one
    /// grouping either goes into one group under all of them together (Combine) or into a group
    /// for each (Seperate).
    /// </summary>
    public abstract class XReportSuperObject : IXSummaryReport
    {
        public enum eMultipleClassificationGroupingMode { Combine, Seperate }
    }
}
