/*
 * Lets property grids and other TypeDescriptor consumers see a report row's classification
 * grouping values as extra read-only properties. The generic container carries a
 * TypeDescriptionProvider attribute. When a descriptor is asked for with a container instance, the
 * provider has the container make a descriptor for its own T and then hands the container to it.
 * That descriptor appends one property per classification spec in the container's grouping
 * results. Reading such a property looks up its spec among the group's spec and value pairs and
 * returns the stored value. The non-generic base classes let the provider work without knowing T.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data.X;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// The provider holds only this base type, so it calls MakeDescriptor to get a descriptor typed
    /// for the container's own T.
    /// </summary>
    public abstract class XReportSuperObjectClassificationGroupingContainerBase
    {
        public abstract XReportClassificationTypeDescriptorBase MakeDescriptor(ICustomTypeDescriptor typeDescriptor);
    }

    /// <summary>
    /// A class that generates grouping properties for a given grouping result set.
    /// </summary>
    [TypeDescriptionProvider(typeof(XReportClassificationPropertyProvider_NonGeneric))]
    public class XReportSuperObjectClassificationGroupingContainer<T> : XReportSuperObjectClassificationGroupingContainerBase
        where T : IXSummaryReport, new()
    {

        /// <summary>
        /// Grouping results.
        /// </summary>
        public GroupingResultList<T> GroupingResults { get; private set; }

        /// <summary>
        /// groupingResults may be null; the parameterless report constructors pass null here.
        /// </summary>
        public XReportSuperObjectClassificationGroupingContainer(GroupingResultList<T> groupingResults)
        {
            this.GroupingResults = groupingResults;
        }

        public override XReportClassificationTypeDescriptorBase MakeDescriptor(ICustomTypeDescriptor typeDescriptor)
        {
            // The descriptor is returned without a container; the provider must call
            // SetClassificatinGroupingContainer afterwards before any classification properties
            // appear.
            return new XReportClassificationTypeDescriptor<T>(typeDescriptor);
        }
    }

    /// <summary>
    /// Supplies property-grid descriptors for grouping containers, adding one read-only property
    /// per classification grouping level.
    /// </summary>
    public class XReportClassificationPropertyProvider_NonGeneric : TypeDescriptionProvider
    {
        protected TypeDescriptionProvider _baseProvider;



        public XReportClassificationPropertyProvider_NonGeneric()
        {
            // This is taken for the non-generic base type, which has no provider attribute of its
            // own. It supplies the container's ordinary reflected properties and the fallback
            // descriptor.
            _baseProvider = TypeDescriptor.GetProvider(typeof(XReportSuperObjectClassificationGroupingContainerBase));
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            XReportClassificationTypeDescriptorBase ctdp = null;
            // Falls back to the base provider for any instance that is not a grouping container,
            // including when TypeDescriptor asks with no instance.
            if (instance is XReportSuperObjectClassificationGroupingContainerBase)
            {
                // Order matters: if the container were not set on the next line, GetPropertiesImpl
                // would find it null and add no classification properties.
                ctdp = ((XReportSuperObjectClassificationGroupingContainerBase)instance).MakeDescriptor(_baseProvider.GetTypeDescriptor(objectType));
                ctdp.SetClassificatinGroupingContainer((XReportSuperObjectClassificationGroupingContainerBase)instance);
            }
            if (ctdp == null)
                return _baseProvider.GetTypeDescriptor(objectType, instance);
            return ctdp;
        }
    }

    /// <summary>
    /// Read-only property whose value is this group's grouping value for one classification spec.
    /// </summary>
    public class XReportClassificationPropertyDescriptor<T>  : PropertyDescriptor where T : IXSummaryReport, new()

    {
        private string _propertyName = string.Empty;
        private Type _propertyType;

        private XReportClassificationGroupingSpec _classificationSpec;


        public XReportClassificationPropertyDescriptor(XReportClassificationGroupingSpec classificationSpec, string propertyName, Type propertyType, Attribute[] attributes)
            : base(propertyName, attributes)
        {
            _classificationSpec = classificationSpec;
            _propertyName = propertyName;
            _propertyType = propertyType;
        }

        public override bool IsBrowsable
        {
            get
            {
                return true;
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// SetValue and ResetValue do nothing, which matches IsReadOnly returning true and
        /// CanResetValue returning false.
        /// </summary>
        public override void SetValue(object component, object value)
        {

        }

        public override void ResetValue(object component)
        {

        }


		public override int GetHashCode()
		{
            return base.GetHashCode();
        }

        public override object GetValue(object component)
        {
            // Any other component, including a container built for a different T, falls through
            // and gets null.
            if (component is XReportSuperObjectClassificationGroupingContainer<T>)
            {
                // Specs are matched by reference, so the value is found only when the same spec
                // instance was used to build the group.
                var __Items = ((XReportSuperObjectClassificationGroupingContainer<T>)component).GroupingResults.GroupingSpecsAndValues.Find(o => o.Item1 == _classificationSpec);
                if (__Items != null)
                {

                    // A found tuple can still hold null; that is the blank group, where the item
                    // had no classification.
                    return __Items.Item2;
                
                }
            }
            
            return null;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type PropertyType
        {
            get
            {
                return _propertyType;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(XReportSuperObjectClassificationGroupingContainer<T>);
            }
        }
    }

    public abstract class XReportClassificationTypeDescriptorBase : CustomTypeDescriptor
    {
        public abstract void SetClassificatinGroupingContainer(XReportSuperObjectClassificationGroupingContainerBase classificationContainer);

        public XReportClassificationTypeDescriptorBase(ICustomTypeDescriptor parent) : base(parent) { }
          
    }

    public class XReportClassificationTypeDescriptor<T> : XReportClassificationTypeDescriptorBase where T : IXSummaryReport, new()
    {

        public XReportClassificationTypeDescriptor(ICustomTypeDescriptor parent)
            : base(parent)
        {
        }

        /// <summary>
        /// This stays null until SetClassificatinGroupingContainer is called; while it is null,
        /// only the base properties are listed.
        /// </summary>
        public XReportSuperObjectClassificationGroupingContainer<T> ClassificationGroupingContainer { get; set; }

        public override void SetClassificatinGroupingContainer(XReportSuperObjectClassificationGroupingContainerBase classificationContainer)
        {
            // Throws InvalidCastException if the container's T differs from this descriptor's T.
            ClassificationGroupingContainer = (XReportSuperObjectClassificationGroupingContainer<T>)classificationContainer;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetPropertiesImpl( base.GetProperties());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetPropertiesImpl( base.GetProperties(attributes) );
        }

        public PropertyDescriptorCollection GetPropertiesImpl(PropertyDescriptorCollection pdc)
        {
            // The original descriptors are copied first, so the container's own properties keep
            // their order ahead of the added ones. The capacity given here is only a starting
            // size.
            List<PropertyDescriptor> list = new List<PropertyDescriptor>(pdc.Count + 1);
            foreach (PropertyDescriptor pd in pdc)
            {
                list.Add(pd);
            }
			Attribute[] attributes = new Attribute[0];
			if (ClassificationGroupingContainer != null)
			{
				foreach (var __Tuple in ClassificationGroupingContainer.GroupingResults.GroupingSpecsAndValues)
				{
					// Only classification specs become properties here; plain property specs at
					// other grouping levels are skipped.
					if (__Tuple.Item1 is XReportClassificationGroupingSpec)
					{
						XReportClassificationGroupingSpec spec = __Tuple.Item1 as XReportClassificationGroupingSpec;
						// The name combines the property name and the classification ID, e.g.
						// "Classifications_12", so two classifications on the same property get
						// distinct names.
						list.Add(new XReportClassificationPropertyDescriptor<T>(spec, spec.Property.Name + "_" + spec.Classification.ID.ToString(), spec.EffectiveType, attributes));
					}
				}
			}

            
            return new PropertyDescriptorCollection(list.ToArray());
        }
    }
}
