/*
 * Turns a DevExpress grid's current layout and its bound objects into grouped report data for
 * printing. The constructor copies the grouped and visible columns into plain TGridColumnInfo
 * records and sorts the objects with TBaseSorter on the first grouping field. It then passes them
 * to BreakupListsByGroups and wraps each non-empty resulting list in a summary report chosen by
 * item type, appending it to the inherited SuperObject list. TBaseSorter compares objects by
 * reading a named property through reflection. TGridColumnInfo keeps only a column's group index,
 * caption, field name and width.
 */
using System;
using System.Collections.Generic;
using Garrora.Interfaces;
using Garrora.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System.Reflection;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// All fields are set once in the constructor; afterwards the properties only read them back,
    /// or in the case of TotalColumnWidth add them up.
    /// </summary>
    public class GroupedGridReportWrapper : ReportWrapper
    {
        private List<TGridColumnInfo> _groupedColumns;
        private List<TGridColumnInfo> _visibleColumns;
        /// <summary>
        /// Holds the same list instance the caller passed, so after the in-place sort below it
        /// reflects the sorted order.
        /// </summary>
        private List<TBase> _baseDataSource;
        /// <summary>
        /// One inner list per group as returned by BreakupListsByGroups; each non-empty one becomes
        /// one summary report.
        /// </summary>
        private List<List<TBase>> _GroupedResults;

        public List<TGridColumnInfo> GroupedColumns
        {
            get { return _groupedColumns; }
        }

        public List<TGridColumnInfo> VisibleColumns
        {
            get { return _visibleColumns; }
        }

        public List<TBase> DataSource
        {
            get { return _baseDataSource; }
        }

        /// <summary>
        /// Recomputed from the visible columns on every read rather than cached.
        /// </summary>
        public int TotalColumnWidth
        {
            get { return GetTotalColumnWidth(); }
        }

        //constructor that takes in the grid control the objects it contains as a base
        public GroupedGridReportWrapper(GridControl GridControl, List<TBase> baseObjects)
        {
            //set report type so know what to do with output
            this.ReportType = eReportType.GridViewPrint;

            _baseDataSource = baseObjects;

            //get the grid from gridcontrol
            GridView grid = (GridView)GridControl.MainView;

            //enumerate the collection for groups
            TGridColumnInfo groupColumn;
            _groupedColumns = new List<TGridColumnInfo>();
            // Columns are recorded in the order the grid's GroupedColumns collection yields them,
            // and groupStrings below follows the same order.
            foreach (GridColumn gc in grid.GroupedColumns)
            {
                groupColumn = new TGridColumnInfo(gc.GroupIndex, gc.Caption, gc.FieldName, gc.Width);
                _groupedColumns.Add(groupColumn);
            }

            //enumerate columns for visible ones
            TGridColumnInfo visibleColumn;
            _visibleColumns = new List<TGridColumnInfo>();
            // Widths are captured as the grid reports them and are what TotalColumnWidth adds up.
            foreach (GridColumn vc in grid.VisibleColumns)
            {
                visibleColumn = new TGridColumnInfo(vc.GroupIndex, vc.Caption, vc.FieldName, vc.Width);
                _visibleColumns.Add(visibleColumn);
            }

            //create a list of the strings that represent the grouping
            List<String> groupStrings = new List<string>();
            // Field names rather than captions are collected because TBaseSorter resolves them as
            // property names through reflection.
            foreach (TGridColumnInfo s in _groupedColumns)
            {
                groupStrings.Add(s.FieldName);
            }

            // sort base object list
            if (groupStrings.Count > 0)
            {
                // Only the first grouping field is sorted on, ascending because the one-argument
                // constructor leaves the order at its default; deeper grouping levels keep
                // whatever relative order List.Sort produces, which is not a stable sort. With no
                // grouped columns the list is passed on unsorted.
                System.Collections.Generic.IComparer<TBase> sorter = new TBaseSorter(groupStrings[0]);
                // Sorts the caller's list in place, so the list passed in, and DataSource, end up
                // reordered.
                baseObjects.Sort(sorter);
            }

            //call breakuplistsbygroups
            _GroupedResults = BreakupListsByGroups(baseObjects, groupStrings);

            foreach (List<TBase> list in _GroupedResults)
            {
                // Empty groups produce no report.
                if (list.Count > 0)
                {
                    // The exact runtime type of the first item picks the summary class for the
                    // whole group; a subclass of one of these types fails every equality check and
                    // falls through to GenericReport.
                    Type superObjType = list[0].GetType();
                    IPrintReportSuperObject obj = null;
                    if (superObjType == typeof(TJob))
                    {
                        obj = new JobSheetSummaryReport(list.ConvertAll<TJob>(BaseToJob), groupStrings);
                    }
                    else if (superObjType == typeof(TQuote))
                    {
                        obj = new QuoteSummaryReport(list.ConvertAll<TQuote>(BaseToQuote), groupStrings);
                    }
                    else if (superObjType == typeof(TIncidentItem))
                    {
                        obj = new SalesEnquirySummaryReport(list.ConvertAll<TIncidentItem>(BaseToIncident), groupStrings);
                    }
                    else if (superObjType == typeof(TCall))
                    {
                        obj = new CallSummaryReport(list.ConvertAll<TCall>(BaseToCall), groupStrings);
                    }
                    else if (superObjType == typeof(TProject))
                    {
                        obj = new ProjectSummaryReport(list.ConvertAll<TProject>(BaseToProject), groupStrings);
                    }
                    else if (superObjType == typeof(TInvoice))
                    {
                        obj = new InvoiceSummaryReport(list.ConvertAll<TInvoice>(BaseToInvoice), groupStrings);
                    }
                    else if (superObjType == typeof(TCredit))
                    {
                        obj = new CreditSummaryReport(list.ConvertAll<TCredit>(BaseToCredit), groupStrings);
                    }
                    else if (superObjType == typeof(TCompany))
                    {
                        obj = new CompanySummaryReport(list.ConvertAll<TCompany>(BaseToCompany), groupStrings);
                    }
                    else
                    {
                        // Any other item type is handed over as the raw TBase list.
                        obj = new GenericReport(list, groupStrings);
                    }
                    // Reports are appended in group order, so SuperObject lists them in the same
                    // order as _GroupedResults.
                    if (obj != null)
                        this.SuperObject.Add(obj);
                }
            }
        }

        /// <summary>
        /// Returns 0 when there are no visible columns; widths 100, 75 and 50 give 225.
        /// </summary>
        private int GetTotalColumnWidth()
        {
            int width = 0;
            if (_visibleColumns != null)
            {
                foreach (TGridColumnInfo col in _visibleColumns)
                {
                    width += col.Width;
                }
            }
            return width;
        }
    }

    //class to sort the tbase objects for grouping
    public class TBaseSorter : IComparer<TBase>
    {
        /// <summary>
        /// Name of the property read from both objects; Type.GetProperty matches it
        /// case-sensitively.
        /// </summary>
        private string _Property;
        /// <summary>
        /// Left unset by the one-argument constructor, so it defaults to Ascending, the enum's
        /// first member.
        /// </summary>
        private SortOrderEnum _SortOrder;

        public TBaseSorter(string propertyName)
        {
            _Property = propertyName;
        }

        public TBaseSorter(string propertyName, SortOrderEnum sortOrder)
        {
            _Property = propertyName;
            _SortOrder = sortOrder;

        }
        /// <summary>
        /// Resolves the property separately on each object's runtime type, so two different TBase
        /// subclasses compare as long as both expose it. Any failure inside the try, such as a
        /// missing property, a value that is not IComparable, or a CompareTo that rejects the other
        /// value's type, is rethrown as an ArgumentException naming the property.
        /// </summary>
        public int Compare(TBase x, TBase y)
        {
            int compareResult = 0;
            PropertyInfo singlePropertyInfo = y.GetType().GetProperty(_Property);
            PropertyInfo singlePropertyInfo2 = x.GetType().GetProperty(_Property);
            object[] indexes = null;

            try
            {
                object obj2 = singlePropertyInfo.GetValue(y, indexes);
                object obj3 = singlePropertyInfo2.GetValue(x, indexes);

                IComparable referenceObject = (IComparable)obj2;
                IComparable singleValue = (IComparable)obj3;
                // A null value sorts before any non-null value in ascending order, and two nulls
                // compare equal.
                if ((obj2 != null) && (obj3 != null))
                {
                    if (_SortOrder.Equals(SortOrderEnum.Ascending))
                    {
                        // Ascending compares x's value to y's; descending swaps the operands to
                        // reverse the order.
                        compareResult = singleValue.CompareTo(referenceObject);
                    }
                    else
                    {
                        compareResult = referenceObject.CompareTo(singleValue);
                    }
                }
                else
                {
                    // Counts a non-null value as 1: x null and y set gives 0 - 1 = -1 so x sorts
                    // first, x set and y null gives 1, both null give 0.
                    compareResult = (obj3 == null ? 0 : 1) - (obj2 == null ? 0 : 1);
                    // Negating here puts nulls last when descending.
                    if (!_SortOrder.Equals(SortOrderEnum.Ascending))
                        compareResult = -compareResult;
                }

            }
            catch
            {
                throw new ArgumentException("Error in TBaseSorter - Probably non-valid property [" + _Property + "] (Remember it's case sensitive!)");
            }
            return compareResult;
        }

        public enum SortOrderEnum
        {
            Ascending,
            Descending
        }
    }

    /// <summary>
    /// Class containing the data from a grid column without any gridview specific objects
    /// </summary>
    public class TGridColumnInfo
    {
        int _groupIndex;
        string _caption;
        string _fieldName;
        int _width;

        public string Caption
        {
            get { return _caption; }
        }
        public string FieldName
        {
            get { return _fieldName; }
        }
        public int GroupIndex
        {
            get { return _groupIndex; }
        }
        public int Width
        {
            get { return _width; }
        }

        /// <summary>
        /// Values are stored exactly as given and exposed read-only; nothing is checked, so a null
        /// caption or field name is kept.
        /// </summary>
        public TGridColumnInfo(int groupIndex, string caption, string fieldName, int width)
        {
            _groupIndex = groupIndex;
            _fieldName = fieldName;
            _caption = caption;
            _width = width;
        }

    }
}
