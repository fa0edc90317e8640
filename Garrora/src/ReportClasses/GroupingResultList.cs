/*
 * Computes and caches aggregate values (sum, min, max, average) over the items of one report
 * group, and holds the grouping spec and value pairs that identify that group. Callers fill Items
 * and add groupings, and reporting code then asks GetValue for names such as "SUM_Quantity".
 * GetValue splits off the function prefix and reads the named property from every item by
 * reflection. It accumulates only the functions allowed by the property's XAggregateFuntion
 * attribute, and packs the rounded results into an AggregatorCacheRecord typed to match the
 * property. That record is cached under the property name, so later requests for other functions
 * on the same property reuse it without a second pass. Items should therefore be complete before
 * the first GetValue for a property, because nothing in this class clears a cached record.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Garrora.Data.X;
using Garrora.Utilities;
using Core;
using System.Windows.Forms;
using Core.Exceptions;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// Specialised version of GroupingResultList, intended for use as a return from PDFReports.GetXSummaryReportData_WithCustomGroupingDescriptors
    /// </summary>
    /// <typeparam name="T">Base type you are reporting over (eg. LINE etc.)</typeparam>
    public class GroupingResultList<T> : GroupingResultListBase where T : IXSummaryReport, new()
    {
        /// <summary>
        /// The items from your base data (eg. LINE)
        /// </summary>
        public List<T> Items { get; private set; }

        /// <summary>
        /// Grouping specifiers and values
        /// </summary>
        public override List<Tuple<XReportGroupingSpecBase, object>> GroupingSpecsAndValues { get; protected set; }

        /// <summary>
        /// Selected aggregation columns, used for building XtraPivotGrid reports
        /// </summary>
        public List<PropertyContainer> SelectedAggregateColumns { get; set; }

        /// <summary>
        /// Add additional layer of GroupingSpec (eg. by calling code)
        /// </summary>
        /// <param name="groupings">List of new groupings and values</param>
        public void AddGroupings(List<Tuple<XReportGroupingSpecBase, object>> groupings)
        {
            // Appends the pairs in the given order after any existing ones. Duplicate specs are
            // not checked, and passing a null list makes AddRange throw ArgumentNullException.
            GroupingSpecsAndValues.AddRange(groupings);
        }
        /// <summary>
        /// Add additional layer of GroupingSpec (eg. by calling code)
        /// </summary>
        /// <param name="spec">New grouping spec</param>
        /// <param name="value">Value</param>
        public void AddGrouping(XReportGroupingSpecBase spec, object value)
        {
            // The report sorter looks up entries by the spec's Property.Name with FindIndex, so if
            // the same spec is added twice only the first pair is ever used for sorting.
            GroupingSpecsAndValues.Add(new Tuple<XReportGroupingSpecBase, object>(spec, value));
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public GroupingResultList()
        {
            // Both lists are created here so AddGrouping and GetValue can use them without null
            // checks.
            GroupingSpecsAndValues = new List<Tuple<XReportGroupingSpecBase, object>>();
            // Items has a private setter, so callers fill the group by adding to this same list
            // instance.
            Items = new List<T>();
        }

        /// <summary>
        /// Get underlying base data items.  The only thing in here is the <see cref="Items"/> collection.
        /// </summary>
        /// <returns></returns>
        public override ICollection GetItems()
        {
            // Returns the live Items list itself, not a snapshot.
            return Items;
        }

        /// <summary>
        /// Get Value of Aggregate by Property path (as a string, because this thing has to be sterilisable by DevExpress)
        /// </summary>
        /// <param name="_propertyType">typeof(this property)</param>
        /// <param name="_propertyName">Name / path of this property on base type</param>
        /// <returns></returns>
        public override object GetValue(Type _propertyType, string _propertyName)
        {
            // A name without an underscore skips aggregation entirely and falls through to the
            // default-value return at the end.
            if (_propertyName.Contains("_"))
            {
                // This is a Aggregate Function + Property name
                int breakPos = _propertyName.IndexOf("_");
                // The split happens at the first underscore only. For example, "SUM_Net_Total"
                // gives funcName "SUM" and propertyName "Net_Total", so property names may contain
                // underscores but function names may not.
                string propertyName = _propertyName.Substring(breakPos + 1, _propertyName.Length - (breakPos + 1));
                string funcName = _propertyName.Substring(0, breakPos);

                PropertyContainer.eAggregateFunctionType funcType = PropertyContainer.eAggregateFunctionType.None;
                // This TryParse overload is case-sensitive, so "sum_Total" fails here and falls
                // through to the default value, just like an unknown prefix.
                if (Enum.TryParse(funcName, out funcType))
                {
                    // The cache is keyed by property name alone. A first call for "SUM_Qty"
                    // computes every function the attribute allows, and a later "MAX_Qty" is
                    // answered from the same record without another pass over Items.
                    if (IsAggregateRecordCached(propertyName))
                    {
                        return GetCachedAggregateRecord(propertyName).GetValue(funcType);
                    }
                    else
                    {
                        // We need to calculate the aggregate values, and cache the results....
                        int numDecimalPlaces = 2;
                        // Every flag starts false and only the attribute can switch one on.
                        // Without the attribute nothing is accumulated, but an empty record is
                        // still built and cached.
                        bool useSUM = false;
                        bool useAVG = false;
                        bool useMIN = false;
                        bool useMAX = false;

                        // Counts every item visited, whether or not its value is null; this is the
                        // divisor for AVG.
                        int itemCount = 0;

                        // The accumulators stay null until the first non-null value arrives. This
                        // lets the nullable result types report null for an empty or all-null
                        // group.
                        decimal? sum = null;
                        decimal? max = null;
                        decimal? min = null;
                        DateTime? minDate = null;
                        DateTime? maxDate = null;
                        TimeSpan? sumTimeSpan = null;
                        TimeSpan? minTimeSpan = null;
                        TimeSpan? maxTimeSpan = null;

                        // The int and decimal types share the decimal accumulators. Summing in
                        // decimal cannot overflow int while adding; conversion back to int happens
                        // once, when the record is built.
                        bool valueIsTypeOfInt = (
                            _propertyType == typeof(int) || _propertyType == typeof(int?) ||
                            _propertyType == typeof(decimal) || _propertyType == typeof(decimal?)
                        );
                        bool valueIsTypeOfDateTime = (
                            _propertyType == typeof(DateTime) || _propertyType == typeof(DateTime?)
                        );
                        bool valueIsTypeOfTimeSpan = (
                            _propertyType == typeof(TimeSpan) || _propertyType == typeof(TimeSpan?)
                        );
                        

                        // See if there's a decorating attribute...
                        PropertyInfo pi = typeof(T).GetProperty(propertyName);
                        // GetProperty looks up one public property by its exact name on T. A
                        // dotted path or a misspelt name returns null and leaves every flag false.
                        if (pi != null)
                        {
                            object[] attrs = pi.GetCustomAttributes(typeof(XAggregateFuntion), false);
                            // Only the first attribute instance is used, and inherited attributes
                            // are not searched because the second argument is false.
                            if (attrs.Length > 0)
                            {
                                XAggregateFuntion attr = (XAggregateFuntion)attrs[0];
                                useSUM = attr.AggregateFunctions.Contains(PropertyContainer.eAggregateFunctionType.SUM);
                                useAVG = attr.AggregateFunctions.Contains(PropertyContainer.eAggregateFunctionType.AVG);
                                useMIN = attr.AggregateFunctions.Contains(PropertyContainer.eAggregateFunctionType.MIN);
                                useMAX = attr.AggregateFunctions.Contains(PropertyContainer.eAggregateFunctionType.MAX);
                                // NumDecimalPlaces affects only decimal results; int results are
                                // always rounded to 0 places. It keeps its default of 2 when the
                                // attribute does not change it.
                                numDecimalPlaces = attr.NumDecimalPlaces;

                                if (Items != null)
                                {
                                    foreach (object item in Items)
                                    {
                                        // A nullable property that holds no value comes back boxed
                                        // as null and is skipped by the check below, though it
                                        // still counts toward itemCount.
                                        object val = pi.GetValue(item, null);

                                        if (val != null)
                                        {
                                            // The branch is chosen from the caller's
                                            // _propertyType, not from pi.PropertyType, so the
                                            // caller must pass the property's real type. Otherwise
                                            // the DateTime and TimeSpan casts below can throw
                                            // InvalidCastException.
                                            if (valueIsTypeOfInt)
                                            {
                                                decimal cval = Convert.ToDecimal(val);

                                                // AVG reuses the running sum; the average is derived
                                                // later as sum divided by itemCount.
                                                if (useSUM || useAVG)
                                                {
                                                    if (sum != null)
                                                    {
                                                        sum += cval;
                                                    }
                                                    else
                                                    {
                                                        sum = cval;
                                                    }
                                                }
                                                if (useMIN)
                                                {
                                                    // The null test comes first so that the first value
                                                    // seeds the minimum, since comparing a decimal with
                                                    // a null decimal? is always false.
                                                    if (min == null || cval < min)
                                                    {
                                                        min = cval;
                                                    }
                                                }
                                                if (useMAX)
                                                {
                                                    if (max == null || cval > max)
                                                    {
                                                        max = cval;
                                                    }
                                                }
                                            }
                                            else if (valueIsTypeOfDateTime)
                                            {
                                                // Unboxing to DateTime also works for DateTime?
                                                // values, because a boxed nullable is boxed as its
                                                // underlying value. Dates only support MIN and MAX.
                                                DateTime cval = (DateTime)val;

                                                if (useMIN)
                                                {
                                                    if (minDate == null || cval < minDate)
                                                    {
                                                        minDate = cval;
                                                    }
                                                }
                                                if (useMAX)
                                                {
                                                    if (maxDate == null || cval > maxDate)
                                                    {
                                                        maxDate = cval;
                                                    }
                                                }
                                            }
                                            else if (valueIsTypeOfTimeSpan)
                                            {
                                                // Adding TimeSpans past TimeSpan.MaxValue throws
                                                // OverflowException, which would escape GetValue
                                                // before anything is cached.
                                                TimeSpan cval = (TimeSpan)val;

                                                if (useSUM || useAVG)
                                                {
                                                    if (sumTimeSpan != null)
                                                    {
                                                        sumTimeSpan += cval;
                                                    }
                                                    else
                                                    {
                                                        sumTimeSpan = cval;
                                                    }
                                                }
                                                if (useMIN)
                                                {
                                                    if (minTimeSpan == null || cval < minTimeSpan)
                                                    {
                                                        minTimeSpan = cval;
                                                    }
                                                }
                                                if (useMAX)
                                                {
                                                    if (maxTimeSpan == null || cval > maxTimeSpan)
                                                    {
                                                        maxTimeSpan = cval;
                                                    }
                                                }
                                            }
                                        }
                                        // Null values still increment the count, so they pull the
                                        // average down. For example, values 10, null and 20 give
                                        // sum 30 and an average of 30 / 3 = 10.
                                        itemCount++;
                                    }

                                }

                            }

                        }

                        // The record type is chosen by an exact match on _propertyType. Types such
                        // as long or double match no branch, leave rec null and reach the
                        // exception below.
                        AggregatorCacheRecordBase rec = null;

                        // Round Values (if Values Set)
                        // Determine Average (if Values Set)
                        if (_propertyType == typeof(int))
                        {
                            rec = new AggregatorCacheRecord<int>();
                            // Convert.ToInt32 throws OverflowException when the rounded decimal
                            // sum is outside int range, for example the sum of two items each
                            // holding int.MaxValue.
                            if (useSUM)
                            {
                                ((AggregatorCacheRecord<int>)rec).Sum = sum != null ? Convert.ToInt32(Rounding.Round(sum.Value, 0)) : 0;
                            }
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<int>)rec).Min = min != null ? Convert.ToInt32(Rounding.Round(min.Value, 0)) : 0;
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<int>)rec).Max = max != null ? Convert.ToInt32(Rounding.Round(max.Value, 0)) : 0;
                            }
                            // The division happens in decimal before rounding. For example, sum 7
                            // over 2 items gives 3.5, which Rounding.Round then takes to 0 places.
                            if (useAVG)
                            {
                                ((AggregatorCacheRecord<int>)rec).Average = sum != null && itemCount > 0 ? Convert.ToInt32(Rounding.Round(sum.Value / itemCount, 0)) : 0;
                            }
                        }
                        else if (_propertyType == typeof(int?))
                        {
                            // Matches the int branch, except that a function with no contributing
                            // value yields null instead of 0.
                            rec = new AggregatorCacheRecord<int?>();
                            if (useSUM)
                            {
                                ((AggregatorCacheRecord<int?>)rec).Sum = sum != null ? Convert.ToInt32(Rounding.Round(sum.Value, 0)) : (int?)null;
                            }
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<int?>)rec).Min = min != null ? Convert.ToInt32(Rounding.Round(min.Value, 0)) : (int?)null;
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<int?>)rec).Max = max != null ? Convert.ToInt32(Rounding.Round(max.Value, 0)) : (int?)null;
                            }
                            if (useAVG)
                            {
                                ((AggregatorCacheRecord<int?>)rec).Average = sum != null && itemCount > 0 ? Convert.ToInt32(Rounding.Round(sum.Value / itemCount, 0)) : (int?)null;
                            }
                        }
                        else if (_propertyType == typeof(decimal))
                        {
                            // Results are rounded to the attribute's NumDecimalPlaces, so with 2
                            // places a sum of 10.456 is stored to two decimals rather than three.
                            rec = new AggregatorCacheRecord<decimal>();
                            if (useSUM)
                            {
                                ((AggregatorCacheRecord<decimal>)rec).Sum = sum != null ? Convert.ToDecimal(Rounding.Round(sum.Value, numDecimalPlaces)) : 0;
                            }
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<decimal>)rec).Min = min != null ? Convert.ToDecimal(Rounding.Round(min.Value, numDecimalPlaces)) : 0;
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<decimal>)rec).Max = max != null ? Convert.ToDecimal(Rounding.Round(max.Value, numDecimalPlaces)) : 0;
                            }
                            if (useAVG)
                            {
                                ((AggregatorCacheRecord<decimal>)rec).Average = sum != null && itemCount > 0 ? Convert.ToDecimal(Rounding.Round(sum.Value / itemCount, numDecimalPlaces)) : 0;
                            }
                        }
                        else if (_propertyType == typeof(decimal?))
                        {
                            // Same as the decimal branch, but with null in place of 0 when nothing
                            // was accumulated.
                            rec = new AggregatorCacheRecord<decimal?>();
                            if (useSUM)
                            {
                                ((AggregatorCacheRecord<decimal?>)rec).Sum = sum != null ? Convert.ToDecimal(Rounding.Round(sum.Value, numDecimalPlaces)) : (decimal?)null;
                            }
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<decimal?>)rec).Min = min != null ? Convert.ToDecimal(Rounding.Round(min.Value, numDecimalPlaces)) : (decimal?)null;
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<decimal?>)rec).Max = max != null ? Convert.ToDecimal(Rounding.Round(max.Value, numDecimalPlaces)) : (decimal?)null;
                            }
                            if (useAVG)
                            {
                                ((AggregatorCacheRecord<decimal?>)rec).Average = sum != null && itemCount > 0 ? Convert.ToDecimal(Rounding.Round(sum.Value / itemCount, numDecimalPlaces)) : (decimal?)null;
                            }
                        }
                        else if (_propertyType == typeof(DateTime))
                        {
                            // DateTime records carry only Min and Max. With no values,
                            // default(DateTime), which equals DateTime.MinValue, is stored.
                            rec = new AggregatorCacheRecord<DateTime>();
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<DateTime>)rec).Min = minDate != null ? minDate.Value : default(DateTime);
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<DateTime>)rec).Max = maxDate != null ? maxDate.Value : default(DateTime);
                            }
                        }
                        else if (_propertyType == typeof(DateTime?))
                        {
                            rec = new AggregatorCacheRecord<DateTime?>();
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<DateTime?>)rec).Min = minDate;
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<DateTime?>)rec).Max = maxDate;
                            }
                        }
                        else if (_propertyType == typeof(TimeSpan))
                        {
                            // The average is rounded to whole seconds by Math.Round, whose default
                            // is round-half-to-even. For example, 90 s and 45 s over 2 items give
                            // 67.5 s, which becomes 68 s.
                            rec = new AggregatorCacheRecord<TimeSpan>();
                            if (useSUM)
                            {
                                ((AggregatorCacheRecord<TimeSpan>)rec).Sum = sumTimeSpan != null ? TimeSpan.FromSeconds(sumTimeSpan.Value.TotalSeconds) : default(TimeSpan);
                            }
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<TimeSpan>)rec).Min = minTimeSpan != null ? minTimeSpan.Value : default(TimeSpan);
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<TimeSpan>)rec).Max = maxTimeSpan != null ? maxTimeSpan.Value : default(TimeSpan);
                            }
                            // The TimeSpan average uses the same itemCount as the numeric types,
                            // so items whose value is null still enlarge the divisor.
                            if (useAVG)
                            {
                                ((AggregatorCacheRecord<TimeSpan>)rec).Average = sumTimeSpan != null && itemCount > 0 ? TimeSpan.FromSeconds(Math.Round(sumTimeSpan.Value.TotalSeconds / itemCount, 0)) : default(TimeSpan);
                            }
                        }
                        else if (_propertyType == typeof(TimeSpan?))
                        {
                            // Same as the TimeSpan branch, but null is stored in place of
                            // default(TimeSpan) when no value contributed.
                            rec = new AggregatorCacheRecord<TimeSpan?>();
                            if (useSUM)
                            {
                                ((AggregatorCacheRecord<TimeSpan?>)rec).Sum = sumTimeSpan != null ? TimeSpan.FromSeconds(sumTimeSpan.Value.TotalSeconds) : (TimeSpan?)null;
                            }
                            if (useMIN)
                            {
                                ((AggregatorCacheRecord<TimeSpan?>)rec).Min = minTimeSpan != null ? minTimeSpan.Value : (TimeSpan?)null;
                            }
                            if (useMAX)
                            {
                                ((AggregatorCacheRecord<TimeSpan?>)rec).Max = maxTimeSpan != null ? maxTimeSpan.Value : (TimeSpan?)null;
                            }
                            ((AggregatorCacheRecord<TimeSpan?>)rec).Average = sumTimeSpan != null && itemCount > 0 ? TimeSpan.FromSeconds(Math.Round(sumTimeSpan.Value.TotalSeconds / itemCount, 0)) : (TimeSpan?)null;
                        }

                        // rec is null only when _propertyType matched none of the eight supported
                        // types above.
                        if (rec == null)
                        {
                            throw new GarroraDeveloperException("Unhandled type " + _propertyType.ToString() + " in GroupingResultList.GetValue()");
                        }
                        else
                        {
                            // The record is cached before the value is returned, so even a record
                            // with no fields set (no attribute found) is stored and reused by
                            // later calls.
                            AddCachedAggregateRecord(propertyName, rec);

                            // The requested function is read from the record just built, the same
                            // way the cached path does it for later calls.
                            return rec.GetValue(funcType);
                        }
                    }
                }
            }

            // Reached for names without an underscore, for unknown function prefixes, and for a
            // null type, which gives null.
            if (_propertyType == null)
                return null;

            // Activator.CreateInstance gives the zero value for value types such as int or
            // decimal, and null for nullable types. A reference type without a public
            // parameterless constructor, such as string, throws MissingMethodException.
            return Activator.CreateInstance(_propertyType);
        }
    }
}
