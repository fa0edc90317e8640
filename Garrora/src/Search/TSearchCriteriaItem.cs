/*
 * Represents one search condition: a field name, an operator and up to two values, plus the
 * classification details used when the field is a classification. CalcDates turns a named period
 * into a start and end date relative to today. The Value and Value2 getters call CalcDates again
 * on each read, so saved date-range searches follow the current date. DateRangeToString gives a
 * label for the same periods. BuildFromClassification and BuildFromFreeClassification take a
 * descriptor whose fieldSpec holds a table name before a '|', derive the column name from the
 * classification's description, and add the built items to a group.
 */
using System;
using Garrora.Data;
using System.Xml.Serialization;

namespace Garrora.Search
{
    [Serializable()]
    public class TSearchCriteriaItem : TSearchItem
    {
        /// <summary>
        /// NONE means Value and Value2 are used as stored; any other value names a period for
        /// CalcDates.
        /// </summary>
        private eAlterDateType _DateRangeType;
        private string _Field;
        private object _Value;
        private object _Value2;
        private eSearchOperator _Operator;
        private string _ClassificationTable;
        /// <summary>
        /// Kept only in memory, since its property carries XmlIgnore; its FieldType is what lets
        /// Value and Value2 recognise a DateTime field.
        /// </summary>
        private TFieldDescriptor _UnprocessedFieldDescriptor;
        private int _ClassificationValueID;
        private eSearchOperator _OriginalClassificationOperator;
        private int _FreeClassificationID;

        public static string DateRangeToString(eAlterDateType dateRangeType)
        {
            // Values not matched below keep their enum name, so Yesterday, Today, Tommorow and
            // NONE return those names as they stand.
            string output = dateRangeType.ToString();

            if (dateRangeType == eAlterDateType.LastMonth)
                output = "Last Month";
            else if (dateRangeType == eAlterDateType.LastWeek)
                output = "Last Week";
            else if (dateRangeType == eAlterDateType.NextMonth)
                output = "Next Month";
            else if (dateRangeType == eAlterDateType.NextWeek)
                output = "Next Week";
            else if (dateRangeType == eAlterDateType.Week)
                output = "This Week";
            else if (dateRangeType == eAlterDateType.Month)
                output = "This Month";
            else if (dateRangeType == eAlterDateType.ThisYear)
                output = "This Year";
            else if (dateRangeType == eAlterDateType.LastYear)
                output = "Last Year";
            else if (dateRangeType == eAlterDateType.NextYear)
                output = "Next Year";
            else if (dateRangeType == eAlterDateType.ThisQuarter)
                output = "This Quarter";
            else if (dateRangeType == eAlterDateType.PreviousQuarter)
                output = "Previous Quarter";
            else if (dateRangeType == eAlterDateType.NextQuarter)
                output = "Next Quarter";
            else if (dateRangeType == eAlterDateType.Quarter1)
                output = "Quarter 1";
            else if (dateRangeType == eAlterDateType.Quarter2)
                output = "Quarter 2";
            else if (dateRangeType == eAlterDateType.Quarter3)
                output = "Quarter 3";
            else if (dateRangeType == eAlterDateType.Quarter4)
                output = "Quarter 4";
            else if (dateRangeType == eAlterDateType.ThisFinancialYear)
                output = "This Financial Year";
            else if (dateRangeType == eAlterDateType.LastFinancialYear)
                output = "Previous Financial Year";
            else if (dateRangeType == eAlterDateType.BeforeToday)
                output = "Before today";
            else if (dateRangeType == eAlterDateType.BeforeTodayInclusive)
                output = "Today or before";
            else if (dateRangeType == eAlterDateType.AfterToday)
                output = "After Today";
            else if (dateRangeType == eAlterDateType.AfterTodayInclusive)
                output = "Today or after";

            return output;
        }
        /// <summary>
        /// Reads the clock through DateTime.Now or DateTime.Today on every call, so each call gives
        /// the range for the moment it runs.
        /// </summary>
        public static Tuple<DateTime, DateTime> CalcDates(eAlterDateType AlterType)
        {

            // This month is the fallback range for any value no branch below matches, including
            // NONE.
            DateTime StartDate = Utils.GetFirstOfMonth();

            DateTime EndDate = Utils.GetLastDayOfMonth();

            if (AlterType == eAlterDateType.Yesterday)
            {
                // Subtracting a day from midnight today handles month and year changes; on the 1st
                // of March the start becomes the last day of February.
                StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                StartDate = StartDate.AddDays(-1);
                EndDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.Today)
            {
                StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.Tommorow)
            {
                StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                StartDate = StartDate.AddDays(+1);
                EndDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.Week)
            {
                //recalc the current week. 
                DateTime CurrentDate = DateTime.Now;
                // Steps back one day at a time until Monday, at most six steps; on a Sunday it
                // moves back six days, so weeks run Monday to Sunday.
                while (CurrentDate.DayOfWeek != DayOfWeek.Monday)
                {
                    CurrentDate = CurrentDate.AddDays(-1);
                }
                StartDate = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, 0, 0, 0);
                DateTime SevenDays = StartDate.AddDays(6);
                EndDate = new DateTime(SevenDays.Year, SevenDays.Month, SevenDays.Day, 23, 59, 59);

            }
            else if (AlterType == eAlterDateType.Month)
            {
                StartDate = Utils.GetFirstOfMonth();
                EndDate = Utils.GetLastDayOfMonth();
            }
            else if (AlterType == eAlterDateType.NextWeek)
            {
                //recalc the current week. 
                DateTime CurrentDate = DateTime.Now;
                while (CurrentDate.DayOfWeek != DayOfWeek.Monday)
                {
                    CurrentDate = CurrentDate.AddDays(-1);
                }
                // Seven days after this week's Monday is next Monday; the range then runs to the
                // following Sunday.
                CurrentDate = CurrentDate.AddDays(7);
                StartDate = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, 0, 0, 0);
                DateTime SevenDays = StartDate.AddDays(6);
                EndDate = new DateTime(SevenDays.Year, SevenDays.Month, SevenDays.Day, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.NextMonth)
            {
                // In December AddMonths(1) rolls into January of next year, and the end comes from
                // Utils.GetLastOfMonth for that month and year.
                DateTime CurrentDate = Utils.GetFirstOfMonth();
                StartDate = CurrentDate.AddMonths(1);
                EndDate = Utils.GetLastOfMonth(StartDate.Month, StartDate.Year);

            }
            else if (AlterType == eAlterDateType.LastWeek)
            {
                //recalc the current week. 
                DateTime CurrentDate = DateTime.Now;
                while (CurrentDate.DayOfWeek != DayOfWeek.Monday)
                {
                    CurrentDate = CurrentDate.AddDays(-1);
                }
                // Seven days before this week's Monday is last Monday; the range runs to last
                // Sunday.
                CurrentDate = CurrentDate.AddDays(-7);
                StartDate = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, 0, 0, 0);
                DateTime SevenDays = StartDate.AddDays(6);
                EndDate = new DateTime(SevenDays.Year, SevenDays.Month, SevenDays.Day, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.LastMonth)
            {
                // In January this gives December of the previous year. The end is the first of the
                // following month minus one day, here 31 December.
                DateTime LastMonthDate = DateTime.Now.AddMonths(-1);
                StartDate = new DateTime(LastMonthDate.Year, LastMonthDate.Month, 1, 0, 0, 0);
                DateTime dDate = StartDate.AddMonths(1);
                dDate = dDate.AddDays(-1);
                EndDate = new DateTime(dDate.Year, dDate.Month, dDate.Day, 23, 59, 59);

            }
            else if (AlterType == eAlterDateType.ThisYear)
            {
                DateTime Current = DateTime.Today;
                StartDate = new DateTime(Current.Year, 1, 1);
                DateTime dDate = StartDate.AddYears(1);
                // One second before next 1 January is 31 December at 23:59:59 of the same year.
                // LastYear and NextYear shift only the starting year.
                EndDate = dDate.AddSeconds(-1);
            }
            else if (AlterType == eAlterDateType.LastYear)
            {
                DateTime Current = DateTime.Today;
                StartDate = new DateTime(Current.Year - 1, 1, 1);
                DateTime dDate = StartDate.AddYears(1);
                EndDate = dDate.AddSeconds(-1);
            }
            else if (AlterType == eAlterDateType.NextYear)
            {
                DateTime Current = DateTime.Today;
                StartDate = new DateTime(Current.Year + 1, 1, 1);
                DateTime dDate = StartDate.AddYears(1);
                EndDate = dDate.AddSeconds(-1);
            }
            else if (AlterType == eAlterDateType.Quarter1 || AlterType == eAlterDateType.Quarter2 || AlterType == eAlterDateType.Quarter3 || AlterType == eAlterDateType.Quarter4 || AlterType == eAlterDateType.PreviousQuarter || AlterType == eAlterDateType.ThisQuarter || AlterType == eAlterDateType.NextQuarter)
            {
                // Months 1 to 3 give quarter 1, 4 to 6 quarter 2, 7 to 9 quarter 3 and 10 to 12
                // quarter 4; in November thisQuarter is 4.
                int thisQuarter;
                //Calc this quarter based on the current month...
                if (DateTime.Today.Month >= 10)
                    thisQuarter = 4;
                else if (DateTime.Today.Month >= 7)
                    thisQuarter = 3;
                else if (DateTime.Today.Month >= 4)
                    thisQuarter = 2;
                else
                    thisQuarter = 1;

                //Then work out which quarter we're looking at based on the requested period...
                int thisYear = DateTime.Today.Year;
                // Previous and next quarter wrap across the year. In February PreviousQuarter
                // becomes quarter 4 of last year; in November NextQuarter becomes quarter 1 of
                // next year. Quarter1 to Quarter4 always use the current year.
                if (AlterType == eAlterDateType.PreviousQuarter)
                {
                    thisQuarter--;
                    if (thisQuarter == 0)
                    {
                        // Move back a year...
                        thisYear--;
                        thisQuarter = 4;
                    }
                }
                else if (AlterType == eAlterDateType.NextQuarter)
                {
                    thisQuarter++;
                    if (thisQuarter > 4)
                    {
                        // Move forward a year...
                        thisYear++;
                        thisQuarter = 1;
                    }
                }
                else if (AlterType == eAlterDateType.Quarter1)
                    thisQuarter = 1;

                else if (AlterType == eAlterDateType.Quarter2)
                    thisQuarter = 2;

                else if (AlterType == eAlterDateType.Quarter3)
                    thisQuarter = 3;

                else if (AlterType == eAlterDateType.Quarter4)
                    thisQuarter = 4;

                //Get the date range for the period...
                if (thisQuarter == 1)
                {
                    // Quarter ends are fixed calendar days at 23:59:59, which the return later
                    // cuts to the date.
                    StartDate = new DateTime(thisYear, 1, 1);
                    EndDate = new DateTime(thisYear, 3, 31, 23, 59, 59);
                }
                else if (thisQuarter == 2)
                {
                    StartDate = new DateTime(thisYear, 4, 1);
                    EndDate = new DateTime(thisYear, 6, 30, 23, 59, 59);
                }
                else if (thisQuarter == 3)
                {
                    StartDate = new DateTime(thisYear, 7, 1);
                    EndDate = new DateTime(thisYear, 9, 30, 23, 59, 59);
                }
                else if (thisQuarter == 4)
                {
                    StartDate = new DateTime(thisYear, 10, 1);
                    EndDate = new DateTime(thisYear, 12, 31, 23, 59, 59);
                }
            }
            else if (AlterType == eAlterDateType.ThisFinancialYear || AlterType == eAlterDateType.LastFinancialYear)
            {
                //This Financial YEar is selected...
                DateTime Current = DateTime.Today;
                // FinancialYearStartsMonth must be 1 to 12, or the DateTime constructor throws
                // ArgumentOutOfRangeException. With month 4, in February this year's April start
                // is still ahead. So the financial year starts last April and ends one second
                // before this April.
                DateTime FinancialYearStart = new DateTime(Current.Year, Settings.CRM.FinancialYearStartsMonth, 1);
                if (FinancialYearStart > DateTime.Today)
                {
                    //This is a future date...  so go back a year
                    FinancialYearStart = FinancialYearStart.AddYears(-1);
                }
                //go back a further year for the previous financial year
                if (AlterType == eAlterDateType.LastFinancialYear)
                {
                    // Going one more year back, with month 4 in February, LastFinancialYear runs
                    // from April two years ago to the end of March last year.
                    FinancialYearStart = FinancialYearStart.AddYears(-1);
                }

                //Set the start date and calculate the end
                StartDate = FinancialYearStart;
                DateTime dDate = FinancialYearStart.AddYears(1);
                EndDate = dDate.AddSeconds(-1);
            }
            else if (AlterType == eAlterDateType.AfterToday)
            {
                //Set the Start to tomorrow
                StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(1);
                // Open-ended ranges are capped at the end of 2100, a date that exists whatever
                // today is (2100 has no 29 Feb).
                EndDate = new DateTime(2100, 12, 31, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.AfterTodayInclusive)
            {
                //Set the Start to today
                StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                // This uses the same 2100 cap as AfterToday.
                EndDate = new DateTime(2100, 12, 31, 23, 59, 59);
            }
            else if (AlterType == eAlterDateType.BeforeToday)
            {
                //Set the End to yesterday
                StartDate = new DateTime(1980, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(1);
                // The start is a fixed 1980 floor built from today's month and day plus one day;
                // 1980 is a leap year, so 29 February is valid in it too. The end is yesterday at
                // 23:59:59.
                EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).AddDays(-1);
            }
            else if (AlterType == eAlterDateType.BeforeTodayInclusive)
            {
                //Set the End to today
                StartDate = new DateTime(1980, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                // The inclusive form uses the same 1980 floor without the extra day and ends
                // today.
                EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            }

            // Both bounds are cut to midnight by .Date, so every end time set above is dropped.
            // For example, Today returns today at 00:00 for both items, and ThisYear ends on 31
            // December at 00:00.
            return new Tuple<DateTime, DateTime>(StartDate.Date, EndDate.Date);
        }


        public eAlterDateType DateRangeType
        {
            get { return this._DateRangeType; }
            set { this._DateRangeType = value; }
        }
        public string Field
        {
            get { return this._Field; }
            set { this._Field = value; }
        }
        /// <summary>
        /// For a BETWEEN on a DateTime field with a named period, the start is worked out again
        /// from today's date on each read, and the stored value is ignored. This path needs
        /// UnprocessedFieldDescriptor to be set; without it (the item constructors that take a
        /// field, or an item read back from XML) the stored value is returned.
        /// </summary>
        public object Value
        {
            get
            {
                if (DateRangeType != eAlterDateType.NONE)
                {
                    if (_Operator == eSearchOperator.BETWEEN)
                    {
                        if (_UnprocessedFieldDescriptor != null && _UnprocessedFieldDescriptor.FieldType == typeof(System.DateTime))
                        {
                            return CalcDates(DateRangeType).Item1;
                        }
                    }
                }
                return this._Value;
            }
            // The setter always stores the value, even when the getter would ignore it for a date
            // range.
            set { this._Value = value; }
        }
        public object Value2
        {
            get
            {
                if (DateRangeType != eAlterDateType.NONE)
                {
                    if (_Operator == eSearchOperator.BETWEEN)
                    {
                        if (_UnprocessedFieldDescriptor != null && _UnprocessedFieldDescriptor.FieldType == typeof(System.DateTime))
                        {
                            // Item2 is the last day of the period at 00:00, since CalcDates drops
                            // the time of day.
                            return CalcDates(DateRangeType).Item2;
                        }
                    }
                }
                return this._Value2;
            }
            set { this._Value2 = value; }
        }

        public eSearchOperator Operator
        {
            get { return this._Operator; }
            set { this._Operator = value; }
        }

        public string ClassificationTable
        {
            get { return this._ClassificationTable; }
            set { this._ClassificationTable = value; }
        }

        [XmlIgnore]
        public TFieldDescriptor UnprocessedFieldDescriptor
        {
            get { return this._UnprocessedFieldDescriptor; }
            set { this._UnprocessedFieldDescriptor = value; }
        }

        public int ClassificationValueID
        {
            get { return this._ClassificationValueID; }
            set { this._ClassificationValueID = value; }
        }

        public eSearchOperator OriginalClassificationOperator
        {
            get { return this._OriginalClassificationOperator; }
            set { this._OriginalClassificationOperator = value; }
        }



        public int FreeClassificationID
        {
            get { return this._FreeClassificationID; }
            set { this._FreeClassificationID = value; }
        }
        public string FYI_button_selection_string { get; set; }

        public TSearchCriteriaItem()
        {
        }

        /// <summary>
        /// Keeps only the letters A to Z and the digits 0 to 9 from the upper-cased description,
        /// and drops every other character. A description of "Sales Area 2" gives "SALESAREA2".
        /// </summary>
        public static string GetSimpleClassificationFieldName(Garrora.Data.TClassification classification)
        {
            string output = "";
            Char[] outarray;
            for (int i = 0; i < classification.Description.Length; i++)
            {
                // Each character is upper-cased on its own with the current culture. Letters that
                // upper-case outside A to Z, such as 'é', are dropped, and an empty description
                // gives an empty string.
                outarray = classification.Description.Substring(i, 1).ToUpper().ToCharArray();
                if ((outarray[0] >= 'A' && outarray[0] <= 'Z') || (outarray[0] >= '0' && outarray[0] <= '9'))
                    output += outarray[0].ToString();
            }
            return output;
        }

        public static void BuildFromFreeClassification(Garrora.Search.TSearchCriteriaGroup group, Garrora.Data.TClassification classification, Garrora.Search.TFieldDescriptor fieldDescriptor, object value, Garrora.Search.eSearchOperator searchOperator)
        {
            // A null value or an empty string adds no item and leaves the group unchanged.
            if (value != null)
            {
                if (!(value is String) || ((value is String) && (String)value != ""))
                {
                    TSearchCriteriaItem srchItem = new Garrora.Search.TSearchCriteriaItem();
                    // The descriptor is cloned, so the item holds its own copy, and its FieldType
                    // lets Value recognise date fields.
                    srchItem.UnprocessedFieldDescriptor = fieldDescriptor.Clone();
                    srchItem.Field = fieldDescriptor.fieldSpec;
                    // Only the first '|' counts. The text before it becomes ClassificationTable,
                    // and Field becomes the simple name followed by the rest of the spec from that
                    // '|' on. With no '|', Field stays the whole spec and ClassificationTable is
                    // not set.
                    for (int i = 0; i < fieldDescriptor.fieldSpec.Length; i++)
                    {
                        if (fieldDescriptor.fieldSpec[i] == '|')
                        {
                            srchItem.ClassificationTable = fieldDescriptor.fieldSpec.Substring(0, i);
                            string simpleclassificationfieldname = GetSimpleClassificationFieldName(classification);
                            srchItem.Field = simpleclassificationfieldname + fieldDescriptor.fieldSpec.Substring(i, fieldDescriptor.fieldSpec.Length - i);
                            // Every {0} in that text is replaced by the simple name. For example,
                            // spec "Company|{0}" with description "Sales Area" gives table
                            // "Company" and field "SALESAREA|SALESAREA". Any other brace in the
                            // spec makes string.Format throw FormatException.
                            srchItem.Field = string.Format(srchItem.Field, simpleclassificationfieldname);
                            break;
                        }
                    }
                    srchItem.Operator = searchOperator;
                    srchItem.Value = value;
                    // The free classification's own ID is recorded; ClassificationValueID is left
                    // at zero.
                    srchItem.FreeClassificationID = classification.ID;

                    group.Items.Add(srchItem);
                }
            }
        }

        public static void BuildFromClassification(Garrora.Search.TSearchCriteriaGroup group, Garrora.Search.TFieldDescriptor fieldDescriptor, Garrora.Data.TClassification classificationValue, Garrora.Search.eSearchOperator searchOperator)
        {
            TSearchCriteriaItem srchItem = new Garrora.Search.TSearchCriteriaItem();
            srchItem.UnprocessedFieldDescriptor = fieldDescriptor.Clone();
            srchItem.Field = fieldDescriptor.fieldSpec;
            for (int i = 0; i < fieldDescriptor.fieldSpec.Length; i++)
            {
                if (fieldDescriptor.fieldSpec[i] == '|')
                {
                    srchItem.ClassificationTable = fieldDescriptor.fieldSpec.Substring(0, i);
                    // Unlike the free case, the column name comes from the value's
                    // RootClassification, so all values under one root give the same field name.
                    string simpleclassificationfieldname = GetSimpleClassificationFieldName(classificationValue.RootClassification);
                    srchItem.Field = simpleclassificationfieldname + fieldDescriptor.fieldSpec.Substring(i, fieldDescriptor.fieldSpec.Length - i);
                    srchItem.Field = string.Format(srchItem.Field, simpleclassificationfieldname);
                    break;
                }
            }
            // Only HAS and HAS_OTHER_THAN add anything; any other operator returns without
            // changing the group.
            if (searchOperator == eSearchOperator.HAS)
            {
                srchItem.Operator = eSearchOperator.LIKE;
                // The pattern matches the ID only with a '|' on each side. For example, ID 42
                // gives "%|42|%", which matches "|7|42|" but not "|142|".
                srchItem.Value = "%|" + classificationValue.ID.ToString() + "|%";
                group.Items.Add(srchItem);
            }
            else if (searchOperator == eSearchOperator.HAS_OTHER_THAN)
            {
                // HAS_OTHER_THAN becomes an AND subgroup of two items: the field must not contain
                // the chosen value's ID but must contain another ID.
                srchItem.Operator = eSearchOperator.NOT_LIKE;
                srchItem.Value = "%|" + classificationValue.ID.ToString() + "|%";
                // The second item copies only Field, so it has no ClassificationTable or
                // UnprocessedFieldDescriptor.
                TSearchCriteriaItem srchItem2 = new Garrora.Search.TSearchCriteriaItem();
                srchItem2.Field = srchItem.Field;
                srchItem2.Operator = eSearchOperator.LIKE;
                // The required ID comes from the descriptor's own Classification, so that must be
                // set before this call or the access fails.
                srchItem2.Value = "%|" + fieldDescriptor.Classification.ID.ToString() + "|%";
                TSearchCriteriaGroup cgroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                cgroup.Items.Add(srchItem);
                cgroup.Items.Add(srchItem2);

                group.Items.Add(cgroup);
            }
        }
        public TSearchCriteriaItem(string field, eSearchOperator _operator, object value)
        {
            Field = field;
            Operator = _operator;
            Value = value;
        }

        public TSearchCriteriaItem(string field, eSearchOperator _operator, object value, object value2)
        {
            Field = field;
            Operator = _operator;
            Value = value;
            Value2 = value2;
        }

        public override string ToString()
        {
            // Value and Value2 are read through their getters, so a date-range BETWEEN prints the
            // dates computed for today. A LIKE item built by BuildFromClassification prints its
            // field, "LIKE" and the pattern.
            if (Value == null)
                return Field + " " + Operator.ToString();
            else if (Value2 == null)
                return Field + " " + Operator.ToString() + " " + Value.ToString();
            else
                return Field + " " + Operator.ToString() + " " + Value.ToString() + " and " + Value2.ToString();
        }
    }
}
