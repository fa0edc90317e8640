/*
 * Splits a flat list of report rows of type T into nested groups and wraps each non-empty group as
 * its own summary report object. GetList turns the selected columns into grouping specs, one for
 * each column whose property exists on T. _GetList then passes those specs to
 * BreakupListsByGroups, which refines the whole list one spec at a time through
 * ProcessBreakupItem. Each resulting group carries its spec/value path and the shared list of
 * aggregate columns, and each non-empty group feeds the classification and aggregate containers of
 * the report built from it. Reflection over T's properties supplies both the grouping values and
 * the list of aggregate-friendly properties.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Garrora.Search;
using Garrora.Data.X;
using Garrora.Data;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// One instance holds the rows of a single group, together with containers built from that
    /// group's GroupingResultList.
    /// </summary>
    public class XGenericSummaryReport<T> : XGenericSummaryReportBase
                                                where T : IXSummaryReport, new()
    {
        #region Properties

        /// <summary>
        /// Holds the list reference handed to the constructor; Results, FirstObject and Count all
        /// read it directly.
        /// </summary>
        private System.Collections.Generic.List<T> _Results;

        /// <summary>
        /// List of the report results.
        /// </summary>
        public System.Collections.Generic.List<T> Results
        {
            get
            {
                return _Results;
            }
        }


        /// <summary>
        /// Returns the first object in the Results list or the default value if the list is empty.
        /// </summary>
        public T FirstObject
        {
            get
            {
                // Needs _Results to be non-null; the parameterless constructor supplies an empty
                // list.
                if (_Results.Count > 0)
                    return _Results[0];
                else
                    return default(T);
            }
        }
        

        #endregion

        #region Calculated Properties

        [GarroraReportOptions(
                true, 
                true, 
                "Count", 
                GarroraReportOptions.eDisplayFormat.None, 
                GarroraReportOptions.eSummaryType.Sum, 
                GarroraReportOptions.eUsage.ListsAndReports, 
                GarroraReportOptions.eAlignment.Default
            )]
        public int Count
        {

            get
            {
                return _Results.Count;
            }
        }



        /// <summary>
        /// Lets callers that hold only the base type learn the row type used for reflection.
        /// </summary>
        public override Type GetResultObjectType()
        {
            return typeof(T);
        }

        #endregion

        #region Virtual Grouping

        /// <summary>
        /// Lists properties that are available for grouping data on (classification and virtual properties)
        /// </summary>
        public XReportSuperObjectClassificationGroupingContainer<T> ClassificationGroupProperties { get; protected set; }

        /// <summary>
        /// Built from the same grouping result as ClassificationGroupProperties; GetAggContainer
        /// exposes it through the base type.
        /// </summary>
        public XReportSuperObjectAggregatePropertyContainer<T> AggregateProperties { get; protected set; }

        public override XReportSuperObjectAggregateContainerBase GetAggContainer()
        {
            return AggregateProperties;
        }
        #endregion

        /// <summary>
        /// Gets a list property infos for aggregate-friendly properties.
        /// </summary>
        public List<PropertyContainer> GetAggregatePropertyInfos()
        {
            // Scans T's public properties, and only int, decimal, DateTime and TimeSpan and their
            // nullable forms qualify, so a string or long property is never listed even when it
            // carries both attributes.
            List<PropertyContainer> results = new List<PropertyContainer>();
            foreach (PropertyInfo pi in typeof(T).GetProperties())
            {
                if (pi.PropertyType == typeof(Int32)
                                || pi.PropertyType == typeof(Int32?)
                                || pi.PropertyType == typeof(Decimal)
                                || pi.PropertyType == typeof(Decimal?)
                                || pi.PropertyType == typeof(DateTime)
                                || pi.PropertyType == typeof(DateTime?)
                                || pi.PropertyType == typeof(TimeSpan)
                                || pi.PropertyType == typeof(TimeSpan?)
                    )
                {
                    object[] attrs1 = pi.GetCustomAttributes(typeof(GarroraReportOptions), true);
                    object[] attrs2 = pi.GetCustomAttributes(typeof(XAggregateFuntion), true);
                    // A property needs both GarroraReportOptions and XAggregateFuntion to be
                    // listed; only the first instance of each attribute is read.
                    if (attrs1.Length > 0 && attrs2.Length > 0)
                    {

                        XAggregateFuntion af = attrs2[0] as XAggregateFuntion;
                        GarroraReportOptions cro = attrs1[0] as GarroraReportOptions;

                        if (cro != null && af != null)
                        {
                            // The name lookup returns the property as a MemberInfo; the first
                            // match is passed on with the heading from the report options and a
                            // new list of the attribute's aggregate functions.
                            MemberInfo[] mii = typeof(T).GetMember(pi.Name);
                            if (mii != null && mii.Length > 0)
                            {
                                results.Add(new PropertyContainer(cro.ColumnHeading,
                                                                    mii[0],
                                                                    pi.PropertyType,
                                                                    new List<PropertyContainer.eAggregateFunctionType>(af.AggregateFunctions))
                                                                    );
                            
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Starts with an empty list and no grouping result, so Count is 0 and FirstObject is
        /// default(T).
        /// </summary>
        public XGenericSummaryReport() : this(new List<T>(), null) { }

        /// <summary>
        /// Both containers are built from the same groupingResults; when called from _GetList,
        /// results is that group's own Items list.
        /// </summary>
        public XGenericSummaryReport(List<T> results, GroupingResultList<T> groupingResults)
        {
            ClassificationGroupProperties = new XReportSuperObjectClassificationGroupingContainer<T>(groupingResults);
            AggregateProperties = new XReportSuperObjectAggregatePropertyContainer<T>(groupingResults);
            this._Results = results;
        }

        public override List<ChartDataPointContainer> BuildChartData(IList objectArray,
                                    SeriesInfo __Series,
                                    List<string> __ArgumentPropertyNames,
                                    List<Type> __ArgumentPropertyTypes,
                                    List<SeriesArgumentType> __ArgumentTypes,
                                    List<PropertyContainer.eGroupingOption> __ArgumentGroupingOptions,
                                    bool combineClassifications)
        {
            // A fresh builder typed on T does all the work; this override only fixes the generic
            // type for callers holding the base type.
            ChartDataBuilder<T> cb = new ChartDataBuilder<T>();

            return   cb.BuildChartData(objectArray,
                                    __Series,
                                    __ArgumentPropertyNames,
                                    __ArgumentPropertyTypes,
                                    __ArgumentTypes,
                                    __ArgumentGroupingOptions,
                                    combineClassifications);

            
        }

        public override IList GetIList(List<string> selectedProperties, 
                                        List<PropertyContainer> selectedColumns,
                                        List<PropertyContainer> subObjectSelectedColumns, 
                                        out List<XReportGroupingSpecBase> groups,
                                        ReportSuperObject.ProgressDelegate progressDelegate,
                                        XReportSuperObject.eMultipleClassificationGroupingMode XSummaryClassificationGroupingMode,
                                        IList results)
        {
            // Keeps only elements that are T; others, and nulls (for which 'is' is false), are
            // dropped without error, so 5 objects of which 2 have another type yield 3 rows.
            List<T> list = new List<T>();
            foreach (object o in results)
            {
                if(o is T)
                    list.Add((T)o);
            }
            // The returned List<XGenericSummaryReport<T>> is handed back as a non-generic IList.
            return GetList(selectedProperties, selectedColumns, subObjectSelectedColumns, out groups, progressDelegate, XSummaryClassificationGroupingMode, list);
        }

        public static List<XGenericSummaryReport<T>> GetList(List<string> selectedProperties,
                                                                List<PropertyContainer> selectedColumns,
                                                                List<PropertyContainer> subObjectSelectedColumns, 
                                                                out List<XReportGroupingSpecBase> groups,
                                                                ReportSuperObject.ProgressDelegate progressDelegate,
                                                                XReportSuperObject.eMultipleClassificationGroupingMode XSummaryClassificationGroupingMode,
                                                                List<T> results)
        {
            // One spec is built per entry in subObjectSelectedColumns, in that order, and the
            // order sets the nesting: the first spec splits the whole list and the next one splits
            // each of those groups.
            groups = new List<XReportGroupingSpecBase>();
            foreach (PropertyContainer pc in subObjectSelectedColumns)
            {
                // this is a regular property
                if (pc.Classification == null)
                {
                    // Columns that name no property of T are skipped without error.
                    PropertyInfo pi = typeof(T).GetProperty(pc.PropertyName);
                    if (pi != null)
                        groups.Add(new XReportGroupingSpec(pi, pc, pc.PropertyType));

                }
                // this is a classification
                else
                {
                    // A classification column is resolved through the property named by its prefix
                    // with every dot removed, so a prefix "A.B." resolves to property "AB"; that
                    // property is read later as the classification container.
                    PropertyInfo pi = typeof(T).GetProperty(pc.ClassificationPropertyPrefix.Replace(".", ""));
                    if (pi != null)
                    {
                        // Only in Seperate mode do free-entry classifications get a typed
                        // effective type looked up from their free type, since that mode groups on
                        // the raw user value; every other case groups on text, so the type is
                        // string.
                        if (XSummaryClassificationGroupingMode == XReportSuperObject.eMultipleClassificationGroupingMode.Seperate
                            && (pc.Classification.ClassificationType == eClassificationType.Free
                            || pc.Classification.ClassificationType == eClassificationType.FreeMulti)
                            )
                        {
                            groups.Add(new XReportClassificationGroupingSpec(pi, pc, TClassification.classificationFreeTypeToTypeDictionary[pc.Classification.FreeType]));
                        }
                        else
                        {
                            groups.Add(new XReportClassificationGroupingSpec(pi, pc, typeof(string)));
                        }
                    }

                }
                
            }


            List<GroupingResultList<T>> resultLists;
            return _GetList(groups, progressDelegate, selectedProperties, selectedColumns, out resultLists, XSummaryClassificationGroupingMode, results);
        }

        /// <summary>
        /// Builds a report given the parameters.  Returns the groupingResults field as an output parameter.
        /// </summary>
        private static List<XGenericSummaryReport<T>> _GetList(List<XReportGroupingSpecBase> groups, 
                                                                ReportSuperObject.ProgressDelegate progressDelegate,
                                                                List<string> selectedProperties, 
                                                                List<PropertyContainer> selectedColumns,
                                                                out List<GroupingResultList<T>> groupingResults,
                                                                XReportSuperObject.eMultipleClassificationGroupingMode multipleClassificationGroupingMode,
                                                                List<T> results)
   		{



            // The callback is optional; each stage is reported only when one is given.
            if (progressDelegate != null)
                progressDelegate("Getting results...");

			if( progressDelegate != null )
				progressDelegate("Grouping results...");

			// groupingResults is both the out value and the source of the reports built below.
			groupingResults = BreakupListsByGroups(results, groups, multipleClassificationGroupingMode);


            // Only columns whose aggregate function is not None are kept, and that one filtered
            // list instance is assigned to every group.
            List<PropertyContainer> selAggColumns = selectedColumns.FindAll(delegate(PropertyContainer o) { return o.ActualColumnAggFunction != PropertyContainer.eAggregateFunctionType.None; });
			foreach (GroupingResultList<T> listGroup in groupingResults)
			{
                listGroup.SelectedAggregateColumns = selAggColumns;

			}

			if( progressDelegate != null )
				progressDelegate("Building report...");
			List<XGenericSummaryReport<T>> returnResults = new List<XGenericSummaryReport<T>>();
			foreach (GroupingResultList<T> list in groupingResults)
			{
				// A group can be empty only when no specs were given and results is empty, because
				// every group made by ProcessBreakupItem gets its first item when it is created;
				// an empty input therefore yields an empty report list.
				if (list.Items.Count > 0)
				{
                    // Each report takes the group's own Items list as its Results and the group
                    // itself for its containers.
                    returnResults.Add(new XGenericSummaryReport<T>(list.Items, list));
				}
			}

			return returnResults;
		}

        /// <summary>
        /// Places one item into the child group for val under currentSubList, creating that group
        /// on first use. blankList and dict are kept per parent group, so the same value under two
        /// different parents gives two separate groups. New groups are appended to NEWlistOfLists
        /// in the order in which their first item is seen.
        /// </summary>
        private static void ProcessBreakupItem(object val, 
                                               T item, 
                                               ref GroupingResultList<T> blankList, 
                                               Dictionary<object, GroupingResultList<T>> dict, 
                                               GroupingResultList<T> currentSubList, 
                                               XReportGroupingSpecBase spec,
                                               List<GroupingResultList<T>> NEWlistOfLists)
        {
            // A null value goes to a single blank group per parent. blankList is passed by ref so
            // that the group created for the first null item is reused for the rest, and it is
            // kept out of dict.
            if (val == null)
            {
                if (blankList == null)
                {
                    blankList = new GroupingResultList<T>();
                    // The new group takes the parent's spec/value pairs and adds this level's
                    // pair, so a leaf reached through two specs holds two pairs.
                    blankList.AddGroupings(currentSubList.GroupingSpecsAndValues);
                    blankList.AddGrouping(spec, val);
                    blankList.Items.Add(item);
                    NEWlistOfLists.Add(blankList);
                }
                else
                {
                    blankList.Items.Add(item);
                }
            }
            else
            {
                // Dates are bucketed before the lookup so that all values in one bucket share a
                // key. Values read from a DateTime? property arrive boxed as DateTime or as null,
                // so the 'is DateTime' test covers the nullable type too.
                if (spec.EffectiveType == typeof(DateTime)
                    || spec.EffectiveType == typeof(DateTime?)
                    )
                {
                    if (val is DateTime)
                    {
                        DateTime d = (DateTime)val;
                        // For a value on day 15 of month 3 in year Y at some time of day, Year
                        // gives Y/1/1, YearAndMonth gives Y/3/1 and YearAndMonthAndDay gives
                        // Y/3/15 with the time dropped.
                        if (spec.PropertyContainer.GroupingOption == PropertyContainer.eGroupingOption.Year)
                        {
                            val = new DateTime(d.Year, 1, 1);
                        }
                        else if (spec.PropertyContainer.GroupingOption == PropertyContainer.eGroupingOption.YearAndMonth)
                        {
                            val = new DateTime(d.Year, d.Month, 1);
                        }
                        else if (spec.PropertyContainer.GroupingOption == PropertyContainer.eGroupingOption.YearAndMonthAndDay)
                        {
                            val = new DateTime(d.Year, d.Month, d.Day);
                        }
                        else
                        {
                            // Any other option keeps month and day but fixes the year to year 4,
                            // the first leap year, so the same calendar day across years groups
                            // together, 29 February included.
                            val = new DateTime(4, d.Month, d.Day);
                        }

                    }
                }

                // Keys compare by the boxed values' own equality, so equal dates or equal strings
                // from different items share one group.
                if (dict.ContainsKey(val))
                {
                    dict[val].Items.Add(item);
                }
                else
                {
                    GroupingResultList<T> newList = new GroupingResultList<T>();
                    newList.AddGroupings(currentSubList.GroupingSpecsAndValues);
                    newList.AddGrouping(spec, val);
                    newList.Items.Add(item);
                    NEWlistOfLists.Add(newList);
                    dict.Add(val, newList);
                }
            }
        }

		/// <summary>
		/// Starts from one group that holds every row and applies each spec in turn, replacing the
		/// current level with the groups it splits into. With no specs the result is that single
		/// group; with an empty input and at least one spec the result is empty.
		/// </summary>
		internal static List<GroupingResultList<T>> BreakupListsByGroups(List<T> results, List<XReportGroupingSpecBase> groups, XReportSuperObject.eMultipleClassificationGroupingMode multipleClassificationGroupingMode)
		{
            List<GroupingResultList<T>> listOfLists = new List<GroupingResultList<T>>();

            
            GroupingResultList<T> initialList = new GroupingResultList<T>();
            initialList.Items.AddRange(results);      

			listOfLists.Add(initialList);



            foreach (XReportGroupingSpecBase __Genericspec in groups)
            {

                List<GroupingResultList<T>> NEWlistOfLists = new List<GroupingResultList<T>>();
                // this is for classifications
                if (__Genericspec is XReportClassificationGroupingSpec)
                {
                    XReportClassificationGroupingSpec spec = __Genericspec as XReportClassificationGroupingSpec;

                    foreach (GroupingResultList<T> currentSubList in listOfLists)
                    {
                        // dict and blankList are reset for each parent group, so values are
                        // grouped only within that parent.
                        Dictionary<object, GroupingResultList<T>> dict = new Dictionary<object, GroupingResultList<T>>();
                        GroupingResultList<T> blankList = null;
                        foreach (T item in currentSubList.Items)
                        {

                            // THIS IS THE STRING VALUE FOR VALUE FOR THE CLASSIFICATION TO BE DISPLAYED
                            string val = "";

                            TClassificationContainer cc;

                            // The property should yield the row's classification container; a
                            // value of any other type becomes null through 'as', and the item is
                            // then treated as having no classification.
                            cc = spec.Property.GetValue(item, null) as TClassificationContainer;



                            // x - FLAG if at least one classification has been added to the report
                            Boolean XHasClassification = false;

                            if (cc != null && cc.XClassifications != null)
                            {
                                // Only links whose parent classification matches this spec's
                                // classification by ID count.
                                foreach (XClassificationLink xcl in cc.XClassifications.FindAll(delegate(XClassificationLink o) { return o.ParentClassification.ID == spec.Classification.ID; }))
                                {
                                    // x - Set flag to true if has classification
                                    XHasClassification = true;

                                    // In Seperate mode each matching link places the item on its
                                    // own, so a row linked to two different values appears in both
                                    // groups, and a row with two links to the same value is added
                                    // to that group twice.
                                    if (multipleClassificationGroupingMode == XReportSuperObject.eMultipleClassificationGroupingMode.Seperate)
                                    {
                                        // this is a free amongst crap -- that rhymes :)
                                        if (xcl.ParentClassification.ClassificationType == eClassificationType.Free.ToString()
                                            || xcl.ParentClassification.ClassificationType == eClassificationType.FreeMulti.ToString())
                                        {
                                            // NOTE : get the actual user value for the free field rather than the description
                                            ProcessBreakupItem(xcl.UserValue, item, ref blankList, dict, currentSubList, spec, NEWlistOfLists);
                                        }
                                        else
                                        {
                                            // Non-free classifications group on the linked
                                            // classification's description.
                                            ProcessBreakupItem(xcl.Classification.Description, item, ref blankList, dict, currentSubList, spec, NEWlistOfLists);
                                        }
                                    }
                                    else
                                    {
                                        // this is a free amongst crap -- that rhymes :)
                                        if (xcl.ParentClassification.ClassificationType == eClassificationType.Free.ToString()
                                            || xcl.ParentClassification.ClassificationType == eClassificationType.FreeMulti.ToString())
                                        {
                                            // Combine mode joins the text of every matching link
                                            // with ", " in link order, so links to A then B give
                                            // the key "A, B", which is a different group from "B,
                                            // A".
                                            if (val == "")
                                                val += xcl.UserValueAsText;
                                            else
                                                val = val + ", " + xcl.UserValueAsText;
                                        }
                                        else
                                        {
                                            if (val == "")
                                                val += xcl.Classification.Description;
                                            else
                                                val = val + ", " + xcl.Classification.Description;
                                        }
                                    }
                                }
                            }
              
                            // add the value to the dictionary
                            // we use the string value if combine is IS set
                            if (multipleClassificationGroupingMode == XReportSuperObject.eMultipleClassificationGroupingMode.Combine)
                            {
                                // In Combine mode each item is placed exactly once per level.
                                ProcessBreakupItem(val, item, ref blankList, dict, currentSubList, spec, NEWlistOfLists);
                            }
                            // ADD BLANK ITEMS - no classification found
                            else if (multipleClassificationGroupingMode == XReportSuperObject.eMultipleClassificationGroupingMode.Seperate)
                            {
                                // x - No match, currently <String>, change <val> to null and process item again
                                if (!XHasClassification)
                                {
                                    // Only items with no matching link reach the blank group here;
                                    // an item whose free links had null user values has already
                                    // gone there through the loop above.
                                    ProcessBreakupItem(null, item, ref blankList, dict, currentSubList, spec, NEWlistOfLists);
                                }

                            }

                        }
                        // This assignment does not disturb the loop, because foreach already holds
                        // an enumerator over the previous level; every parent group is still
                        // visited, and listOfLists ends up as the new level.
                        listOfLists = NEWlistOfLists;
                        

                    }


                }
                // this is for regular virtual and aggregate properties
                else
                {
                    XReportGroupingSpec spec = __Genericspec as XReportGroupingSpec;



                    foreach (GroupingResultList<T> currentSubList in listOfLists)
                    {

                        Dictionary<object, GroupingResultList<T>> dict = new Dictionary<object, GroupingResultList<T>>();
                        GroupingResultList<T> blankList = null;
                        foreach (T item in currentSubList.Items)
                        {
                            // Regular properties group on the raw reflected value, and null values
                            // go to the blank group.
                            object val = spec.Property.GetValue(item, null);

                            ProcessBreakupItem(val, item, ref blankList, dict, currentSubList, spec, NEWlistOfLists);

                        }
                        listOfLists = NEWlistOfLists;
                        
                    }

                }
            }

			return listOfLists;
		}
    }
}
