/*
 * Grouping results can cache aggregate values per property name as AggregatorCacheRecord<T>
 * entries holding sum, min, max and average. Subclasses supply the items, the grouping specs with
 * their values, and a typed GetValue lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Exceptions;

namespace Garrora.ReportClasses
{
	public abstract class AggregatorCacheRecordBase
	{
		protected AggregatorCacheRecordBase()
		{ }

		public abstract object GetValue(PropertyContainer.eAggregateFunctionType valueType);

	}

	public class AggregatorCacheRecord<T> : AggregatorCacheRecordBase
	{
		public T Sum { get; set; }
		public T Min { get; set; }
		public T Max { get; set; }
		public T Average { get; set; }

		/// <summary>
		/// Only AVG, SUM, MIN and MAX map to a field, and any other function type, such as None,
		/// throws.
		/// </summary>
		public override object GetValue(PropertyContainer.eAggregateFunctionType valueType)
		{
			if (valueType == PropertyContainer.eAggregateFunctionType.AVG)
			{
				return this.Average;
			}
			else if (valueType == PropertyContainer.eAggregateFunctionType.SUM)
			{
				return this.Sum;
			}
			else if (valueType == PropertyContainer.eAggregateFunctionType.MIN)
			{
				return this.Min;
			}
			else if (valueType == PropertyContainer.eAggregateFunctionType.MAX)
			{
				return this.Max;
			}
			else
			{
				throw new GarroraDeveloperException("Unhandled scenario in AggregatorCacheRecord<T>.GetValue()");
			}
		}

	}

	public abstract class GroupingResultListBase
	{
		public abstract ICollection GetItems();
		/// <summary>
		/// The cache is private, so records enter and leave only through the three methods below.
		/// </summary>
		private Dictionary<string, AggregatorCacheRecordBase> AggregatorCache { get; set; }
		public abstract List<Tuple<XReportGroupingSpecBase, object>> GroupingSpecsAndValues { get; protected set; }

		public abstract object GetValue(Type _propertyType, string _propertyName);


		public GroupingResultListBase()
		{
			this.AggregatorCache = new Dictionary<string, AggregatorCacheRecordBase>();
		}

		public bool IsAggregateRecordCached(string propertyName)
		{
			return this.AggregatorCache.ContainsKey(propertyName);
		}

		/// <summary>
		/// Dictionary.Add throws on a name already cached, so check IsAggregateRecordCached first.
		/// </summary>
		public void AddCachedAggregateRecord(string properyName, AggregatorCacheRecordBase value)
		{
			this.AggregatorCache.Add(properyName, value);
		}

		public AggregatorCacheRecordBase GetCachedAggregateRecord(string propertyName)
		{
			// The indexer throws KeyNotFoundException for a name that was never added.
			return this.AggregatorCache[propertyName];
		}

	}
}
