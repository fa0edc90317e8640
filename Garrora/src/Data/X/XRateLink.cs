/*
 * Links a label classification to a charge-out rate and a cost rate, and exposes formatted values
 * from those rates for reports. The three related objects are joined through XForeignKey
 * properties, and BuildResultSpecific passes their names to ReadSingleton. The getters read the
 * joined rates and return an empty string or null when a rate is missing. The class declares no
 * own columns, so LoadDataSpecific assigns nothing.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XRateLink : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TRateLink)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TRateLinkSearch();
        }

        #region Database Fields
        #endregion Database Fields
        #region Dependent Properties

        [GarroraReportOptions(true, true, "Charge Out Rate")]
        [XPropertyDependency("ChargeOutRate", new string[] { "RateFormatted" })]
        public string ChargeOutRateRateFormatted
        {
            get
            {
                // ChargeOutRate is joined with a LEFT join, so it can be null. Every ChargeOutRate
                // getter falls back to an empty string, or null for the period.
                if (this.ChargeOutRate != null)
                {
                    return this.ChargeOutRate.RateFormatted;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Cost Rate")]
        [XPropertyDependency("CostRate", new string[] { "RateFormatted" })]
        public string CostRateRateFormatted
        {
            get
            {
                if (this.CostRate != null)
                {
                    return this.CostRate.RateFormatted;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Charge Out Initial Rate")]
        [XPropertyDependency("ChargeOutRate", new string[] { "FirstXRateFormatted" })]
        public string ChargeOutRateInitialRateFormatted
        {
            get
            {
                if (this.ChargeOutRate != null)
                {
                    return this.ChargeOutRate.FirstXRateFormatted;
                }
                return "";
            }
        }
        [GarroraReportOptions(true, false, "Cost Initial Rate")]
        [XPropertyDependency("CostRate", new string[] { "FirstXRateFormatted" })]
        public string CostRateInitialRateFormatted
        {
            get
            {
                if (this.CostRate != null)
                {
                    return this.CostRate.FirstXRateFormatted;
                }
                return "";
            }
        }
        /// <summary>
        /// Shown as a time only. It stays null rather than a default DateTime when there is no
        /// rate, so an empty cell is distinct from a zero-length period.
        /// </summary>
        [GarroraReportOptions(true, false, "Charge Out Initial Rate Period", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XPropertyDependency("ChargeOutRate", new string[] { "FirstXAsHours" })]
        public DateTime? ChargeOutRateInitialPeriod
        {
            get
            {
                if (this.ChargeOutRate != null)
                {
                    return this.ChargeOutRate.FirstXAsHours;
                }
                return null;
            }
        }
        [GarroraReportOptions(true, false, "Cost Initial Rate Period", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XPropertyDependency("CostRate", new string[] { "FirstXAsHours" })]
        public DateTime? CostRateInitialPeriod
        {
            get
            {
                if (this.CostRate != null)
                {
                    return this.CostRate.FirstXAsHours;
                }
                return null;
            }
        }
        [GarroraReportOptions(true, true, "Charge Out Rate Name")]
        [XPropertyDependency("ChargeOutRate", new string[] { "Description" })]
        public string ChargeOutRateDescription
        {
            get
            {
                if (this.ChargeOutRate != null)
                {
                    return this.ChargeOutRate.Description;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Cost Rate Name")]
        [XPropertyDependency("CostRate", new string[] { "Description" })]
        public string CostRateDescription
        {
            get
            {
                if (this.CostRate != null)
                {
                    return this.CostRate.Description;
                }
                return "";
            }
        }

        #endregion Dependent Properties
        #region Database Tables
        /// <summary>
        /// Both rates come from the Rate table through different columns, so the charge-out and
        /// cost rates of one link can differ or be missing on their own.
        /// </summary>
        [XForeignKey("Rate", "ID", "ChargeOutRateID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XRate ChargeOutRate { get; private set; }

        [XForeignKey("Rate", "ID", "CostRateID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XRate CostRate { get; private set; }

        #endregion Database Tables
        #region Dependent Properties
        [GarroraReportOptions(true, true, "Label")]
        [XPropertyDependency("LabelClassification", new string[] { "Description", "Archived", "Deleted" })]
        public string LabelClassificationDescription
        {
            get
            {
                XClassification label = this.LabelClassification;

                // The getter still guards against null even though the classification is joined
                // with an INNER join.
                if (label == null)
                {
                    return "";
                }
                else
                {
                    string archived = "";
                    // Archived and deleted labels both get the same suffix. For example,
                    // Description "Standard" with Archived true gives "Standard (deleted)".
                    // Archived rows reach this point because the join reads them as well as active
                    // ones.
                    if (label.Archived || label.Deleted)
                    {
                        archived = " (deleted)";
                    }
                    return label.Description + archived;
                }
            }
        }
        #endregion Dependent Properties
        #region Database Tables
        /// <summary>
        /// An INNER join, unlike the rate joins, so a link row without a matching classification is
        /// left out of the joined results.
        /// </summary>
        [XForeignKey("Classification", "ID", "ClassificationID", eXReadOption.ActiveAndArchived, eXJoinType.INNER, "")]
        public XClassification LabelClassification { get; private set; }
        #endregion Database Tables
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The names must match the three XForeignKey properties above, one call for each
            // joined object.
            this.ReadSingleton<XRateLink, XClassification>(path, stuff, "LabelClassification", true);
            this.ReadSingleton<XRateLink, XRate>(path, stuff, "ChargeOutRate", true);
            this.ReadSingleton<XRateLink, XRate>(path, stuff, "CostRate", true);
        }
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            #region X System Fields
            #endregion X System Fields
            #region Database Fields

            // Iterate over the fields - we don't know exatly what they are. The ordinal contains
            // the position the field is defined in the database - which will (should, has to) be the
            // exact same location within the DataReader - as given by GetOrdinal.
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                // With no own columns declared, every field item falls into the empty default and
                // the loop assigns nothing. A new XField property would need its own case here.
                switch (fieldItem.FieldName)
                {
                    default:
                        {
                        }
                        break;
                }
            }

            #endregion Database Fields
        }
    }
}
