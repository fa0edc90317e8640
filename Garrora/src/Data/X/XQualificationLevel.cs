/*
 * Holds one qualification level as a read-only report row, whose own columns come from the
 * database and whose other values come from joined rows. LoadDataSpecific copies each listed
 * reader column into its property by matching the field name. BuildResultSpecific fills the joined
 * TrainingCompany and Qualification objects. The dependent properties then either pass through a
 * value from those joins, with an empty string when the join found nothing, or turn a period and
 * length pair into text such as "6 months". Searching uses TQualificationLevelSearch, while asking
 * for a search ID field name throws.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// Read-only row for one level of a qualification, with its training, validity and provider
    /// details formatted as text.
    /// </summary>
    public class XQualificationLevel : XBase
    {
        /// <summary>
        /// The table name is looked up in TConst.ObjectMetadata under TQualificationLevel, so this
        /// row reads from the same table as that type.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TQualificationLevel)].DatabaseTable;
            }
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                // Throws when asked for the search ID field name, unlike XQualificationRegulation,
                // which returns one.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A new search object is made on each call.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TQualificationLevelSearch();
        }

        #region Database Fields

        [GarroraReportOptions(true, true, "Level Desc")]
        [XField("Description")]
        public string Description { get; private set; }

        /// <summary>
        /// This ID is matched against Qualification.ID by the foreign key on the Qualification
        /// property, so a value with no active qualification leaves that property null.
        /// </summary>
        [XField("QualificationID")]
        public int QualificationID { get; private set; }
        /// <summary>
        /// Decimal order; per its report label, 1 is the highest level.
        /// </summary>
        [GarroraReportOptions(true, false, "Order (1 = highest)")]
        [XField("Order")]
        public decimal Order { get; private set; }

        /// <summary>
        /// Frequency, duration and validity are each stored as an enum period plus a length. The
        /// text properties below combine each pair into one string.
        /// </summary>
        [XField("TrainingCourseFrequencyPeriod")]
        public TQualification.eTrainingFrequency TrainingCourseFrequencyPeriod { get; private set; }
        [XField("TrainingCourseFrequencyLength")]
        public int TrainingCourseFrequencyLength { get; private set; }

        [XField("TrainingCourseDurationPeriod")]
        public TQualification.eTrainingDuration TrainingCourseDurationPeriod { get; private set; }
        /// <summary>
        /// Unlike the frequency and validity lengths, which are ints, the duration length is
        /// decimal, so a fractional duration such as 1.5 is kept.
        /// </summary>
        [XField("TrainingCourseDurationLength")]
        public decimal TrainingCourseDurationLength { get; private set; }

        [XField("ValidityPeriod")]
        public TQualification.eValidityPeriod ValidityPeriod { get; private set; }
        [XField("ValidityLength")]
        public int ValidityLength { get; private set; }

        [GarroraReportOptions(true, false, "Course Ref")]
        [XField("TrainingReference")]
        public string TrainingReference { get; private set; }

        /// <summary>
        /// This ID is joined to Company.ID through the TrainingCompany property below.
        /// </summary>
        [XField("TrainingCompanyID")]
        public int TrainingCompanyID { get; private set; }

        #endregion Database Fields

        #region Dependent Properties

        /// <summary>
        /// Gives an empty string when the left join found no company, so the report column never
        /// holds null.
        /// </summary>
        [GarroraReportOptions(true, true, "Training Provider")]
        [XPropertyDependency("TrainingCompany", new string[] { "DisplayName" })]
        public string TrainingCompanyName
        {
            get
            {
                if (TrainingCompany != null)
                {
                    return TrainingCompany.DisplayName;
                }
                return "";
            }
        }

        #endregion Dependent Properties

        #region Database Tables

        /// <summary>
        /// This LEFT join reads both active and archived companies, so a level whose provider has
        /// been archived still shows the provider's name. With no match the property is null.
        /// </summary>
        [XForeignKey("Company", "ID", "TrainingCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany TrainingCompany { get; private set; }

        #endregion Database Tables
        #region Dependent Properties

        /// <summary>
        /// Read through the joined Qualification, so it stays empty when that qualification is not
        /// active, because only active qualifications are joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Accreditation Body")]
        [XPropertyDependency("Qualification", new string[] { "AccreditingCompanyName" })]
        public string AccreditationBodyName
        {
            get
            {
                if (this.Qualification != null)
                {
                    return this.Qualification.AccreditingCompanyName;
                }
                return "";
            }
        }

        /// <summary>
        /// Like the other Qualification pass-throughs, this gives an empty string when the
        /// qualification was not joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Qualification Title/Desc")]
        [XPropertyDependency("Qualification", new string[] { "Title" })]
        public string QualificationTitle
        {
            get
            {
                if (this.Qualification != null)
                {
                    return this.Qualification.Title;
                }
                return "";
            }
        }

        /// <summary>
        /// The text comes from the joined qualification, so a level whose qualification is not
        /// active shows an empty regulation.
        /// </summary>
        [GarroraReportOptions(true, true, "Regulation")]
        [XPropertyDependency("Qualification", new string[] { "RegulationDescription" })]
        public string QualificationRegulationDescription
        {
            get
            {
                if (this.Qualification != null)
                {
                    return this.Qualification.RegulationDescription;
                }
                return "";
            }
        }

        /// <summary>
        /// Gives an empty string when no qualification was joined, the same as the other
        /// Qualification pass-throughs.
        /// </summary>
        [GarroraReportOptions(true, false, "Qualification Ref")]
        [XPropertyDependency("Qualification", new string[] { "Reference" })]
        public string QualificationReference
        {
            get
            {
                if (this.Qualification != null)
                {
                    return this.Qualification.Reference;
                }
                return "";
            }
        }

        #endregion Dependent Properties

        #region Database Tables

        /// <summary>
        /// Only active qualifications are read, unlike the company joins, which also read archived
        /// rows.
        /// </summary>
        [XForeignKey("Qualification", "ID", "QualificationID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XQualification Qualification { get; private set; }

        #endregion Database Tables

        #region Dependent Properties

        [GarroraReportOptions(true, false, "Validity")]
        [XPropertyDependency("this", new string[] { "ValidityPeriod", "ValidityLength" })]
        public string ValidityText
        {
            get
            {
                string text = "";
                // A length of 0 or less, or a period other than Months or Years, gives an empty
                // string. Example: 3 with Years gives "3 years". The unit is plural even for 1.
                if (this.ValidityLength > 0)
                {
                    if (this.ValidityPeriod == TQualification.eValidityPeriod.Months)
                    {
                        text = this.ValidityLength.ToString() + " months";
                    }
                    else if (this.ValidityPeriod == TQualification.eValidityPeriod.Years)
                    {
                        text = this.ValidityLength.ToString() + " years";
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Follows the same rules as ValidityText, using the frequency enum instead: only Months
        /// and Years with a length above 0 give text. For example, 6 with Months gives "6 months",
        /// and 0 with Years gives "".
        /// </summary>
        [GarroraReportOptions(true, true, "Training Frequency")]
        [XPropertyDependency("this", new string[] { "TrainingCourseFrequencyPeriod", "TrainingCourseFrequencyLength" })]
        public string TrainingFrequencyText
        {
            get
            {
                string text = "";
                // A length of 0 or less skips both branches whatever the period is, so the empty
                // text set above is what comes back.
                if (this.TrainingCourseFrequencyLength > 0)
                {
                    if (this.TrainingCourseFrequencyPeriod == TQualification.eTrainingFrequency.Months)
                    {
                        text = this.TrainingCourseFrequencyLength.ToString() + " months";
                    }
                    else if (this.TrainingCourseFrequencyPeriod == TQualification.eTrainingFrequency.Years)
                    {
                        text = this.TrainingCourseFrequencyLength.ToString() + " years";
                    }
                }
                return text;
            }
        }

        [GarroraReportOptions(true, true, "Training Course Duration")]
        [XPropertyDependency("this", new string[] { "TrainingCourseDurationLength", "TrainingCourseDurationPeriod" })]
        public string TrainingDurationText
        {
            get
            {
                string text = "";
                // The decimal length is printed with the default ToString. Example: 1.5 with Days
                // gives "1.5 days". Periods other than Hours, Days or Weeks give an empty string.
                if (this.TrainingCourseDurationLength > 0)
                {
                    if (this.TrainingCourseDurationPeriod == TQualification.eTrainingDuration.Hours)
                    {
                        // For example, 8 with Hours gives "8 hours", and 0.5 with Hours gives "0.5
                        // hours" because 0.5 passes the > 0 check. The default decimal ToString
                        // follows the current culture, so the decimal separator can differ between
                        // machines.
                        text = this.TrainingCourseDurationLength.ToString() + " hours";
                    }
                    else if (this.TrainingCourseDurationPeriod == TQualification.eTrainingDuration.Days)
                    {
                        text = this.TrainingCourseDurationLength.ToString() + " days";
                    }
                    else if (this.TrainingCourseDurationPeriod == TQualification.eTrainingDuration.Weeks)
                    {
                        text = this.TrainingCourseDurationLength.ToString() + " weeks";
                    }
                }
                return text;
            }
        }

        #endregion Dependent Properties

        /// <summary>
        /// Reads the joined rows by property name. The dependent text properties give empty strings
        /// whenever one of these relations stays null.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string names the TrainingCompany property, whose foreign key joins on
            // TrainingCompanyID.
            this.ReadSingleton<XQualificationLevel, Garrora.Data.X.XCompany>(path, stuff, "TrainingCompany", true);
            // Reads the "AccreditationBody" relation; the accreditation name shown comes through
            // Qualification instead.
            this.ReadSingleton<XQualificationLevel, Garrora.Data.X.XCompany>(path, stuff, "AccreditationBody", true);
            // The Qualification relation carries the accreditation, title, regulation and
            // reference values shown by the dependent properties above.
            this.ReadSingleton<XQualificationLevel, Garrora.Data.X.XQualification>(path, stuff, "Qualification", true);
        }

        /// <summary>
        /// Each FieldItem names a column and its position in the reader. Properties whose field is
        /// not in the list are not assigned here and keep whatever value they already hold.
        /// </summary>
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
                switch (fieldItem.FieldName)
                {
                    case "QualificationID":
                        {
                            // The current value is passed in beside the column value, and its type
                            // decides which XAssignValue is used and so what type comes back.
                            this.QualificationID = XBase.XAssignValue(this.QualificationID, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "Description":
                        {
                            this.Description = XBase.XAssignValue(this.Description, dr[fieldItem.Ordinal]);
                        }
                        break;
                    // Order is read into a decimal, so fractional orders between whole levels can
                    // be stored.
                    case "Order":
                        {
                            this.Order = XBase.XAssignValue(this.Order, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "TrainingReference":
                        {
                            this.TrainingReference = XBase.XAssignValue(this.TrainingReference, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "TrainingCompanyID":
                        {
                            this.TrainingCompanyID = XBase.XAssignValue(this.TrainingCompanyID, dr[fieldItem.Ordinal]);
                        }
                        break;

                    // A length of 0 or less read here makes the matching text property empty,
                    // whatever its period is.
                    case "TrainingCourseFrequencyLength":
                        {
                            this.TrainingCourseFrequencyLength = XBase.XAssignValue(this.TrainingCourseFrequencyLength, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "TrainingCourseDurationLength":
                        {
                            this.TrainingCourseDurationLength = XBase.XAssignValue(this.TrainingCourseDurationLength, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "ValidityLength":
                        {
                            this.ValidityLength = XBase.XAssignValue(this.ValidityLength, dr[fieldItem.Ordinal]);
                        }
                        break;

                    case "TrainingCourseFrequencyPeriod":
                        {
                            // The period columns are read as ints and cast to their enums. A value
                            // with no enum member is kept, and the text properties show an empty
                            // string for it.
                            this.TrainingCourseFrequencyPeriod = (TQualification.eTrainingFrequency)XBase.XAssignValue((int)this.TrainingCourseFrequencyPeriod, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "TrainingCourseDurationPeriod":
                        {
                            // The same int round trip as the frequency period: the int read from
                            // the column is cast to eTrainingDuration.
                            this.TrainingCourseDurationPeriod = (TQualification.eTrainingDuration)XBase.XAssignValue((int)this.TrainingCourseDurationPeriod, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "ValidityPeriod":
                        {
                            // After this cast, ValidityText only shows text for Months or Years.
                            // Any other value, whether or not it has an enum member, gives an
                            // empty validity text.
                            this.ValidityPeriod = (TQualification.eValidityPeriod)XBase.XAssignValue((int)this.ValidityPeriod, dr[fieldItem.Ordinal]);
                        }
                        break;
                    // Field names that are not listed above are ignored, so extra entries in
                    // nonXBaseFieldItems leave every property unchanged.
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
