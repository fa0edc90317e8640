/*
 * Maps one qualification row and its related rows into a report object. LoadDataSpecific copies
 * matching reader columns into the field properties, and BuildResultSpecific fills the accrediting
 * company, training company, regulation, item list and level list from the joined result. The text
 * properties turn the length and period fields into display strings and return empty text once
 * LevelCount is above zero. The count properties filter Items by Expired and by ForeignTable. Each
 * derived property names its inputs through XPropertyDependency, so a report that asks for a
 * derived column also loads the fields and related objects it reads.
 */
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// Report-facing data object for a qualification definition. When a qualification has levels,
    /// the per-qualification training and validity text is blanked so that it is not shown at the
    /// wrong granularity.
    /// </summary>
    public class XQualification : XBase
    {
        /// <summary>
        /// The table name is looked up from the metadata registered for TQualification rather than
        /// held here, so both types read the same table.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TQualification)].DatabaseTable;
            }
        }

        /// <summary>
        /// A new search object is created on every call.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TQualificationSearch();
        }

        #region XFields

        /// <summary>
        /// Paired with ValidityPeriod. Both are read only by ValidityText.
        /// </summary>
        [XField("ValidityLength")]
        public int ValidityLength
        {
            get;
            private set;
        }

        [XField("ValidityPeriod")]
        public TQualification.eValidityPeriod ValidityPeriod
        {
            get;
            private set;
        }

        /// <summary>
        /// Both the XField name and the AccreditingCompany foreign key use the column spelling with
        /// one c. The property name is not what ties this value to the column.
        /// </summary>
        [XField("AcreditingCompanyID")]
        public int AccreditingCompanyID
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the local key for the TrainingCompany join.
        /// </summary>
        [XField("TrainingCompanyID")]
        public int TrainingCompanyID
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the local key for the Regulation join.
        /// </summary>
        [XField("RegulationID")]
        public int RegulationID
        {
            get;
            private set;
        }

        [XField("TrainingReference")]
        public string TrainingReference
        {
            get;
            private set;
        }

        /// <summary>
        /// TrainingFrequencyText renders only the zero value and Years of this enum. Any other
        /// value gives empty text.
        /// </summary>
        [XField("TrainingCourseFrequencyPeriod")]
        public TQualification.eTrainingFrequency TrainingCourseFrequencyPeriod
        {
            get;
            private set;
        }

        [XField("TrainingCourseFrequencyLength")]
        public int TrainingCourseFrequencyLength
        {
            get;
            private set;
        }

        /// <summary>
        /// TrainingDurationText renders only the zero value, Days and Weeks of this enum. Any other
        /// value gives empty text.
        /// </summary>
        [XField("TrainingCourseDurationPeriod")]
        public TQualification.eTrainingDuration TrainingCourseDurationPeriod
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the only length held as a decimal. ValidityLength and
        /// TrainingCourseFrequencyLength are int.
        /// </summary>
        [XField("TrainingCourseDurationLength")]
        public decimal TrainingCourseDurationLength
        {
            get;
            private set;
        }

        /// <summary>
        /// XQualificationItem exposes this through its own IsFGas, which gives false when that
        /// item's Qualification is not loaded.
        /// </summary>
        [XField("IsFGas")]
        [GarroraReportOptions(true, false, "F-Gas")]
        public bool IsFGas
        {
            get;
            private set;
        }

        #endregion XFields

        #region XProperties
        /// <summary>
        /// Example: with two active levels loaded this gives an empty string. With Levels empty or
        /// not loaded it gives TrainingReference unchanged.
        /// </summary>
        [GarroraReportOptions(true, false, "Training Course Ref")]
        [XPropertyDependency("this", new string[] { "LevelCount", "TrainingReference" })]
        public string TrainingReferenceForDisplay
        {
            get
            {
                // If any active level exists, the reference is hidden, on the assumption that the
                // reference belongs to the levels.
                if (LevelCount > 0)
                {
                    return "";
                }
                return TrainingReference;
            }
        }

        /// <summary>
        /// Only months and years are rendered. Any other period value, a length of zero or less, or
        /// a qualification that has levels all give an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Validity")]
        [XPropertyDependency("this", new string[] { "LevelCount", "ValidityPeriod", "ValidityLength" })]
        public string ValidityText
        {
            get
            {
                string ValidText = "";
                // Example: LevelCount 0, ValidityLength 12 and period Years give "12 years". The
                // same values with LevelCount 1 give "", and so does a length of 0 or a negative
                // length.
                if (LevelCount == 0)
                {
                    if (ValidityLength > 0)
                    {
                        // This compares with 0 rather than a named member, so it relies on months
                        // being the enum's zero value. If the enum were reordered, this check
                        // would need to change too.
                        if (ValidityPeriod == 0)
                        {
                            // The unit word is always plural, so a length of 1 gives "1 months".
                            ValidText = ValidityLength.ToString()+" months";
                        }
                        else if (ValidityPeriod == TQualification.eValidityPeriod.Years)
                        {
                            ValidText = ValidityLength.ToString() + " years";
                        }
                    }
                }
                return ValidText;
            }
        }

        /// <summary>
        /// This follows the same rules as ValidityText. For example, length 3 with period Years
        /// gives "3 years".
        /// </summary>
        [GarroraReportOptions(true, false, "Training Frequency")]
        [XPropertyDependency("this", new string[] { "LevelCount", "TrainingCourseFrequencyPeriod", "TrainingCourseFrequencyLength" })]
        public string TrainingFrequencyText
        {
            get
            {
                string TrainingFrequency = "";
                if (LevelCount == 0)
                {
                    // Example: length 6 with the zero period value gives "6 months". A negative
                    // length skips both branches and leaves the empty string.
                    if (TrainingCourseFrequencyLength > 0)
                    {
                        if (TrainingCourseFrequencyPeriod == 0)
                        {
                            TrainingFrequency = TrainingCourseFrequencyLength.ToString() + " months";
                        }
                        else if (TrainingCourseFrequencyPeriod == TQualification.eTrainingFrequency.Years)
                        {
                            TrainingFrequency = TrainingCourseFrequencyLength.ToString() + " years";
                        }
                    }
                }
                return TrainingFrequency;
            }
        }

        /// <summary>
        /// Length is a decimal, so a fractional value such as 1.5 with period Days renders as "1.5
        /// days". Period value 0 is treated as hours.
        /// </summary>
        [GarroraReportOptions(true, false, "Training Course Duration")]
        [XPropertyDependency("this", new string[] { "LevelCount", "TrainingCourseDurationLength", "TrainingCourseDurationPeriod" })]
        public string TrainingDurationText
        {
            get
            {
                string TrainingDuration = "";
                if (LevelCount == 0)
                {
                    if (TrainingCourseDurationLength > 0)
                    {
                        if (TrainingCourseDurationPeriod == 0)
                        {
                            // decimal.ToString uses the current culture's decimal separator and
                            // keeps the value's scale, so a value held as 2.00 prints as "2.00
                            // hours".
                            TrainingDuration = TrainingCourseDurationLength.ToString() + " hours";
                        }
                        else if (TrainingCourseDurationPeriod == TQualification.eTrainingDuration.Days)
                        {
                            TrainingDuration = TrainingCourseDurationLength.ToString() + " days";
                        }
                        else if (TrainingCourseDurationPeriod == TQualification.eTrainingDuration.Weeks)
                        {
                            TrainingDuration = TrainingCourseDurationLength.ToString() + " weeks";
                        }
                    }
                }
                return TrainingDuration;
            }
        }

        [GarroraReportOptions(true, true, "Title")]
        [XField("Title")]
        public string Title
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Reference")]
        [XField("Reference")]
        public string Reference
        {
            get;
            private set;
        }

        /// <summary>
        /// The LEFT join with ActiveAndArchived means an archived accrediting company still fills
        /// this. When no company row matches, it stays unset and AccreditingCompanyName gives "".
        /// </summary>
        [XForeignKey("Company", "ID", "AcreditingCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XCompany AccreditingCompany
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike TrainingCompanyName, this is not blanked when the qualification has levels.
        /// </summary>
        [GarroraReportOptions(true, true, "Accreditation Body")]
        [XPropertyDependency("AccreditingCompany", new string[] { "DisplayName" })]
        public string AccreditingCompanyName
        {
            get
            {
                if (AccreditingCompany != null)
                {
                    return AccreditingCompany.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// This uses the same join rules as AccreditingCompany, keyed on TrainingCompanyID.
        /// </summary>
        [XForeignKey("Company", "ID", "TrainingCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XCompany TrainingCompany
        {
            get;
            private set;
        }

        /// <summary>
        /// This declares two dependencies because it reads both the joined company and LevelCount.
        /// Dropping the LevelCount dependency would let a report load the company without the
        /// levels that decide whether the name is shown.
        /// </summary>
        [GarroraReportOptions(true, true, "Training Provider")]
        [XPropertyDependency("this", new string[] { "LevelCount" })]
        [XPropertyDependency("TrainingCompany", new string[] { "DisplayName" })]
        public string TrainingCompanyName
        {
            get
            {
                // This uses "<= 0" where the other text properties test "== 0". Both behave the
                // same, because LevelCount is never negative.
                if (TrainingCompany != null && LevelCount <= 0)
                {
                    return TrainingCompany.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// This is not blanked by levels. It is empty only when no regulation row was joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Regulation")]
        [XPropertyDependency("Regulation", new string[] { "Description" })]
        public string RegulationDescription
        {
            get
            {
                if (Regulation != null)
                {
                    return Regulation.Description;
                }
                return "";
            }
        }

        /// <summary>
        /// Like RegulationDescription, this ignores LevelCount.
        /// </summary>
        [GarroraReportOptions(true, false, "Regulation Website")]
        [XPropertyDependency("Regulation", new string[] { "URL" })]
        public string RegulationURL
        {
            get
            {
                if (Regulation != null)
                {
                    return Regulation.URL;
                }
                return "";
            }
        }

        /// <summary>
        /// This is a LEFT join that includes archived regulations, so a missing or unmatched
        /// RegulationID leaves Regulation unset rather than dropping the qualification.
        /// </summary>
        [XForeignKey("QualificationRegulation", "ID", "RegulationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XQualificationRegulation Regulation
        {
            get;
            private set;
        }

        

        /// <summary>
        /// This always returns true. Its only role is the dependency attribute, which makes a
        /// request for this property also load these item columns.
        /// </summary>
        [XPropertyDependency("Items", new string[] { "TrainingProviderName", "ValidFrom", "ValidTo", "TrainingFrom", "TrainingTo", "Expired", "DocumentsAsString", "UserObjectDisplayValue", "UserObjectType" })]
        public bool EverythingInItems
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This counts items that are not expired, whatever type of holder they belong to. Items
        /// with no ValidTo count as current.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Qualified")]
        [XPropertyDependency("Items", new string[] { "ID", "Expired" })]
        public int QualificationItemsCount
        {
            get
            {
                if (Items != null)
                {
                    // FindAll builds a new filtered list on each read and only its Count is used,
                    // so Items itself is never changed. Example: two valid contacts, one expired
                    // contact, one valid company and one expired company give 3.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (!o.Expired)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// Engineers are recognised only by ForeignTable matching the contact table name exactly,
        /// so any other or differently cased value is left out of both the engineer and supplier
        /// counts.
        /// </summary>
        [GarroraReportOptions(true, false, "Qualified Engineers")]
        [XPropertyDependency("Items", new string[] { "ID", "ForeignTable", "Expired" })]
        public int QualificationEngineerCount
        {
            get
            {
                if (Items != null)
                {
                    // With the same five items as above, this gives 2: the two valid contacts.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (!o.Expired && o.ForeignTable == TContact.DatabaseTableName)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// Suppliers are items whose ForeignTable equals the company table name.
        /// </summary>
        [GarroraReportOptions(true, false, "Qualified Suppliers")]
        [XPropertyDependency("Items", new string[] { "ID", "ForeignTable", "Expired" })]
        public int QualificationSupplierCount
        {
            get
            {
                if (Items != null)
                {
                    // With the same five items, this gives 1. The expired company is excluded.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (!o.Expired && o.ForeignTable == TCompany.DatabaseTableName)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// This counts every active item, expired or not.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Qualified (incl Expired)")]
        [XPropertyDependency("Items", new string[] { "ID" })]
        public int QualificationItemsInclExpiredCount
        {
            get
            {
                if (Items != null)
                {
                    // This counts all loaded items, including any whose ForeignTable is neither
                    // the contact nor the company table. This total can therefore exceed the
                    // engineer and supplier counts added together, which give 3 and 2 for the five
                    // items above against a total of 5.
                    return Items.Count;
                }
                return 0;
            }
        }

        [GarroraReportOptions(true, false, "Qualified Engineers (incl Expired)")]
        [XPropertyDependency("Items", new string[] { "ID", "ForeignTable" })]
        public int QualificationEngineerInclExpiredCount
        {
            get
            {
                if (Items != null)
                {
                    // The dependency omits Expired because this filter reads only ForeignTable.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (o.ForeignTable == TContact.DatabaseTableName)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }
        [GarroraReportOptions(true, false, "Qualified Suppliers (incl Expired)")]
        [XPropertyDependency("Items", new string[] { "ID", "ForeignTable" })]
        public int QualificationSupplierInclExpiredCount
        {
            get
            {
                if (Items != null)
                {
                    // As with the engineer version, Expired is not requested because it is not
                    // read. The five example items give 2.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {

                        if (o.ForeignTable == TCompany.DatabaseTableName)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Expired is worked out against today's date each time it is read, so these counts can
        /// change between reads of the same loaded object.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Expired Qualifications")]
        [XPropertyDependency("Items", new string[] { "ID", "Expired" })]
        public int ExpiredQualificationItemsCount
        {
            get
            {
                if (Items != null)
                {
                    // Read on the same day, this plus QualificationItemsCount equals
                    // QualificationItemsInclExpiredCount. The five example items give 2 + 3 = 5.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (o.Expired)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }

        [GarroraReportOptions(true, false, "Expired Engineer Qualifications")]
        [XPropertyDependency("Items", new string[] { "ID", "ForeignTable", "Expired" })]
        public int ExpiredQualificationEngineerCount
        {
            get
            {
                if (Items != null)
                {
                    // The five example items give 1: the expired contact.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (o.Expired && o.ForeignTable == TContact.DatabaseTableName)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }
        [GarroraReportOptions(true, false, "Expired Supplier Qualifications")]
        [XPropertyDependency("Items", new string[] { "ID", "ForeignTable", "Expired" })]
        public int ExpiredQualificationSupplierCount
        {
            get
            {
                if (Items != null)
                {
                    // The five example items give 1: the expired company.
                    List<XQualificationItem> all = Items.FindAll(delegate (XQualificationItem o)
                    {
                        if (o.Expired && o.ForeignTable == TCompany.DatabaseTableName)
                        {
                            return true;
                        }
                        return false;
                    });

                    return all.Count;
                }
                return 0;
            }
        }


        /// <summary>
        /// Only active items are loaded. Items that are not active are missing from every count
        /// above.
        /// </summary>
        [XForeignKey("QualificationItem", "QualificationID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XQualificationItem> Items
        {
            // Rows are joined where QualificationItem.QualificationID equals this object's ID. The
            // list holds items of every holder type, and the count properties separate them by
            // ForeignTable.
            get;
            private set;
        }

        /// <summary>
        /// This is 0 when Levels was not loaded as well as when no levels exist. Both cases make
        /// the text properties above show their values.
        /// </summary>
        [XPropertyDependency("Levels", new string[] { "ID" })]
        public int LevelCount
        {
            // Because Levels is loaded with the Active option, archived or inactive levels do not
            // raise this count, so they do not blank the text properties.
            get
            {
                if (Levels != null)
                {
                    return Levels.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Rows are joined where QualificationLevel.QualificationID equals this object's ID, so
        /// only this qualification's levels are counted.
        /// </summary>
        [XForeignKey("QualificationLevel", "QualificationID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XQualificationLevel> Levels
        {
            get;
            private set;
        }
        #endregion XProperties

        /// <summary>
        /// These reads fill the related objects. If a list is not read, the counts built on it
        /// return 0.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each read names the property it fills. The string must match the property name for
            // the related object to be stored.
            ReadSingleton<XQualification, XCompany>(path, stuff, "AccreditingCompany", true);
            ReadSingleton<XQualification, XCompany>(path, stuff, "TrainingCompany", true);
            ReadSingleton<XQualification, XQualificationRegulation>(path, stuff, "Regulation", true);
            // Items is read as a list because one qualification can have many item rows. The eight
            // item counts depend on this read.
            ReadList<XQualification, XQualificationItem>(path, stuff, "Items", true);
            // LevelCount, and through it every text property that hides itself when levels exist,
            // sees levels only when this read has filled Levels.
            ReadList<XQualification, XQualificationLevel>(path, stuff, "Levels", true);
        }

        /// <summary>
        /// Columns are matched by exact FieldName. A name with no case here is ignored without an
        /// error, and the matching property keeps its previous value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem current in nonXBaseFieldItems)
            {
                // The current property value is passed to XAssignValue together with the reader
                // value, and the result replaces the property.
                switch (current.FieldName)
                {
                    case "ValidityLength":
                        this.ValidityLength = XBase.XAssignValue(this.ValidityLength, dr[current.Ordinal]);
                        break;

                    case "ValidityPeriod":
                        // The value is read as an int and cast to the enum without checking, so an
                        // undefined database value passes through unchanged.
                        this.ValidityPeriod = (TQualification.eValidityPeriod)XBase.XAssignValue((int)this.ValidityPeriod, dr[current.Ordinal]);
                        break;

                    // The database column is spelt "Acrediting", which differs from the property
                    // name, so this case label has to keep the column spelling.
                    case "AcreditingCompanyID":
                        this.AccreditingCompanyID = XBase.XAssignValue(this.AccreditingCompanyID, dr[current.Ordinal]);
                        break;

                    case "Title":
                        this.Title = XBase.XAssignValue(this.Title, dr[current.Ordinal]);
                        break;

                    case "Reference":
                        this.Reference = XBase.XAssignValue(this.Reference, dr[current.Ordinal]);
                        break;

                    case "TrainingCompanyID":
                        this.TrainingCompanyID = XBase.XAssignValue(this.TrainingCompanyID, dr[current.Ordinal]);
                        break;

                    case "RegulationID":
                        this.RegulationID = XBase.XAssignValue(this.RegulationID, dr[current.Ordinal]);
                        break;

                    case "TrainingCourseFrequencyPeriod":
                        // The same unchecked int-to-enum cast as ValidityPeriod applies here. An
                        // undefined stored value then renders as empty text in
                        // TrainingFrequencyText.
                        this.TrainingCourseFrequencyPeriod = (TQualification.eTrainingFrequency)XBase.XAssignValue((int)this.TrainingCourseFrequencyPeriod, dr[current.Ordinal]);
                        break;

                    case "TrainingCourseFrequencyLength":
                        this.TrainingCourseFrequencyLength = XBase.XAssignValue(this.TrainingCourseFrequencyLength, dr[current.Ordinal]);
                        break;

                    case "TrainingCourseDurationPeriod":
                        // An undefined stored value passes through this cast and renders as empty
                        // text in TrainingDurationText.
                        this.TrainingCourseDurationPeriod = (TQualification.eTrainingDuration)XBase.XAssignValue((int)this.TrainingCourseDurationPeriod, dr[current.Ordinal]);
                        break;

                    case "TrainingCourseDurationLength":
                        // The decimal assignment keeps fractional lengths, which
                        // TrainingDurationText prints as they are.
                        this.TrainingCourseDurationLength = XBase.XAssignValue(this.TrainingCourseDurationLength, dr[current.Ordinal]);
                        break;

                    case "TrainingReference":
                        this.TrainingReference = XBase.XAssignValue(this.TrainingReference, dr[current.Ordinal]);
                        break;

                    // XQualificationItem.IsFGas reads this value through its Qualification.
                    case "IsFGas":
                        this.IsFGas = XBase.XAssignValue(this.IsFGas, dr[current.Ordinal]);
                        break;

                }
            }
        }
    }
}
