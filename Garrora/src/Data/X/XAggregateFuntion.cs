/*
 * Attribute, allowed once per property, recording which aggregate function types apply to it and a
 * decimal place count; the constructors copy the passed types into a fresh list, in order.
 */
using System;
using System.Collections.Generic;
using Garrora.ReportClasses;

namespace Garrora.Data.X
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XAggregateFuntion : Attribute
    {
        public List<PropertyContainer.eAggregateFunctionType> AggregateFunctions { get; private set; }
        public int NumDecimalPlaces { get; private set; }

        /// <summary>
        /// Defaults the decimal place count to 2.
        /// </summary>
        public XAggregateFuntion(params PropertyContainer.eAggregateFunctionType[] types)
            : this(2, types)
        {
        }

        public XAggregateFuntion(int numDecPlaces, params PropertyContainer.eAggregateFunctionType[] types)
        {
            NumDecimalPlaces = numDecPlaces;
            AggregateFunctions = new List<PropertyContainer.eAggregateFunctionType>();
            AggregateFunctions.AddRange(types);
        }
    }

}
