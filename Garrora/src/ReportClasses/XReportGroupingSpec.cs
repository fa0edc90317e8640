/*
 * Grouping specs pair a reflected property of the row type with its chosen column and the type its
 * values are treated as; the classification form reads a container property and takes its
 * classification from the column.
 */
using System;
using System.Reflection;
using Garrora.Data.X;
using Garrora.Data;

namespace Garrora.ReportClasses
{
    public abstract class XReportGroupingSpecBase
    {
        /// <summary>
        /// Can differ from the property's own type, for example string for classification text, and
        /// it decides whether date bucketing applies.
        /// </summary>
        public Type EffectiveType { get; protected set; }
        public PropertyInfo Property { get; protected set; }
        public PropertyContainer PropertyContainer { get; protected set; }
    }

    public class XReportGroupingSpec : XReportGroupingSpecBase
    {
        public XReportGroupingSpec(PropertyInfo property, PropertyContainer pc, Type effectiveType)
        {
            this.EffectiveType = effectiveType;
            this.Property = property;
            this.PropertyContainer = pc;
        }
    }

    public class XReportClassificationGroupingSpec : XReportGroupingSpecBase
    {
        public TClassification Classification
        {
            get
            {
                // Returns null when no column was given.
                if (this.PropertyContainer != null)
                    return this.PropertyContainer.Classification;
                else
                    return null;
            }
        }

        public XReportClassificationGroupingSpec(PropertyInfo classificationContainerProperty, PropertyContainer pc, Type effectiveType)
        {
            this.EffectiveType = effectiveType;
            this.PropertyContainer = pc;
            this.Property = classificationContainerProperty;
        }
    }
}
