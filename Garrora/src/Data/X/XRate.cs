/*
 * Maps one rate row onto a read-only object and adds display values for reports. LoadDataSpecific
 * copies the stored columns from a data reader, and the other properties are derived from them.
 * RateTypeText splits the stored rate type at capital letters, and FirstXAsHours turns the decimal
 * FirstX into a time of day. The two formatted properties render money amounts with the display
 * format of Currency, which is resolved from CurrencyID, or with that of DefaultCurrency when
 * Currency is null.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Garrora.Data.X
{
    public class XRate : XBase
    {
        /// <summary>
        /// Holds the text RateTypeText builds on its first read; RateTypeText_CACHED records that
        /// it has been built.
        /// </summary>
        private string _RateTypeText;
        private bool RateTypeText_CACHED;

        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TRate)].DatabaseTable;

        public override TSearch GetSearchObject()
        {
            return new TRateSearch();
        }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description { get; private set; }

        [GarroraReportOptions(true, true, "Type")]
        [XPropertyDependency("this", "RateType")]
        public string RateTypeText
        {
            get
            {
                // Built once and then reused, and nothing in this class clears the flag, so the
                // first read must come after RateType is loaded. Example: "TravelRate" gives
                // "Travel Rate". The first T gets no space because the builder is still empty, and
                // the R gets one. A null RateType gives an empty string.
                if (!RateTypeText_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (RateType != null)
                    {
                        foreach (char c in RateType)
                        {
                            string cc = c.ToString();
                            sb.Append(sb.Length > 0 && c >= 'A' && c <= 'Z' ? " " + cc : cc);
                        }
                    }
                    _RateTypeText = sb.ToString();
                    RateTypeText_CACHED = true;
                }
                return _RateTypeText;
            }
        }

        [XField("RateType")]
        public string RateType { get; private set; }

        [XField("FirstX")]
        public decimal FirstX { get; private set; }

        [GarroraReportOptions(true, false, "Initial Rate Period", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XPropertyDependency("this", "FirstX")]
        public DateTime FirstXAsHours
        {
            get
            {
                // FirstX is turned into a time only for travel and work rates; every other rate
                // type shows midnight whatever FirstX holds. Example: 1.5 gives Hours 1 and
                // Minutes 30, so 01:30 on 1 January 1900. The date part carries no meaning, and
                // Hours must stay within 0 to 23 for the DateTime constructor to accept it.
                if (RateType == TRate.eRateType.TravelRate.ToString() || RateType == TRate.eRateType.WorkRate.ToString())
                {
                    Int32 Hours = Convert.ToInt32(Math.Floor(FirstX));
                    Int32 Minutes = Convert.ToInt32((FirstX - Hours) * 60);

                    return new DateTime(1900, 1, 1, Hours, Minutes, 0);
                }
                else
                {
                    return new DateTime(1900, 1, 1, 0, 0, 0);
                }
            }
            // Inverse of the getter: 01:30 gives 1 + 30/60 = 1.5. Seconds and the date are
            // dropped, and the rate type is not checked.
            set
            {
                FirstX = value.Hour + (decimal)value.Minute / 60;
            }
        }

        [XField("FirstXRate")]
        public decimal FirstXRate { get; private set; }

        [GarroraReportOptions(true, true, "Rate")]
        [XPropertyDependency("this", "Rate", "Currency", "DefaultCurrency")]
        public string RateFormatted
        {
            get
            {
                // Uses the rate's own currency format when Currency was resolved from CurrencyID,
                // and otherwise the default currency's format string.
                if (Currency != null)
                {
                    return Rate.ToString(Currency.DisplayFormat);
                }
                else
                {
                    return Rate.ToString(DefaultCurrency.DisplayFormat);
                }
            }
        }

        [GarroraReportOptions(true, false, "Initial Rate")]
        [XPropertyDependency("this", "FirstXRate", "Currency", "DefaultCurrency")]
        public string FirstXRateFormatted
        {
            get
            {
                if (Currency != null)
                {
                    return FirstXRate.ToString(Currency.DisplayFormat);
                }
                else
                {
                    return FirstXRate.ToString(DefaultCurrency.DisplayFormat);
                }
            }
        }

        [XField("Rate")]
        public decimal Rate { get; private set; }

        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        [XField("IsPredefined")]
        public bool IsPredefined { get; private set; }

        [GarroraReportOptions(true, false, "Cost Rate")]
        [XField("IsCostRate")]
        public bool IsCostRate { get; private set; }

        /// <summary>
        /// No XForeignKey property is declared in this class, so there is nothing to fill.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        /// <summary>
        /// Copies each stored column that comes from the reader, and columns that no case matches
        /// are skipped. DefaultCurrency and Currency are not set by this method.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Description":
                        Description = XAssignValue(Description, dr[fi.Ordinal]);
                        break;

                    case "RateType":
                        RateType = XAssignValue(RateType, dr[fi.Ordinal]);
                        break;

                    case "FirstX":
                        FirstX = XAssignValue(FirstX, dr[fi.Ordinal]);
                        break;

                    case "FirstXRate":
                        FirstXRate = XAssignValue(FirstXRate, dr[fi.Ordinal]);
                        break;

                    case "Rate":
                        Rate = XAssignValue(Rate, dr[fi.Ordinal]);
                        break;

                    case "CurrencyID":
                        CurrencyID = XAssignValue(CurrencyID, dr[fi.Ordinal]);
                        break;

                    case "IsPredefined":
                        IsPredefined = XAssignValue(IsPredefined, dr[fi.Ordinal]);
                        break;

                    case "IsCostRate":
                        IsCostRate = XAssignValue(IsCostRate, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
