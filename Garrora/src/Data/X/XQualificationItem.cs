/*
 * Represents one qualification held by an owner identified by ForeignTable and ForeignID, along
 * with its validity and training dates. The owner can be a contact or a company, and each is
 * joined through its own foreign key. Most report properties read through the joined
 * Qualification, QualificationLevel, TrainingProvider, owner or Documents, and return an empty
 * string, null or false when that object is not loaded. BuildResultSpecific reads those related
 * objects in, and LoadDataSpecific fills the raw columns from a data reader. DocumentsAsString is
 * computed on first read and cached in two fields.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Garrora.Search;

namespace Garrora.Data.X
{
    public class XQualificationItem : XBase
    {
        /// <summary>
        /// The table name comes from the shared metadata keyed by the TQualificationItem type.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TQualificationItem)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TQualificationItemSearch();
        }

        #region XFields

        [XField("QualificationID")]
        public int QualificationID
        {
            get;
            private set;
        }

        [XField("QualificationLevelID")]
        public int QualificationLevelID
        {
            get;
            private set;
        }

        /// <summary>
        /// ForeignID and ForeignTable together name the owner; the UserObjectContact and
        /// UserObjectCompany keys below both join on this pair.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID
        {
            get;
            private set;
        }

        [XField("ForeignTable")]
        public string ForeignTable
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Valid From")]
        [XField("ValidFrom")]
        public DateTime? ValidFrom
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Valid To")]
        [XField("ValidTo")]
        public DateTime? ValidTo
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Training From")]
        [XField("TrainingFrom")]
        public DateTime? TrainingFrom
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Training To")]
        [XField("TrainingTo")]
        public DateTime? TrainingTo
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Certificate No/Ref")]
        [XField("TrainingReference")]
        public string TrainingReference
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Next Training Date")]
        [XField("NextTrainingDate")]
        public DateTime? NextTrainingDate
        {
            get;
            private set;
        }

        #endregion XFields

        #region XProperties
        /// <summary>
        /// Yields a date only when TrainingFrom is set, Qualification is loaded and its frequency
        /// length is above zero. A length of zero or less, or a missing input, gives null. The date
        /// itself comes from TQualification.TrainingFrequency_CalcNextDate, given the start date,
        /// the length and the period.
        /// </summary>
        [GarroraReportOptions(true, false, "Training Due Date")]
        [XPropertyDependency("this", new string[] { "TrainingFrom" })]
        [XPropertyDependency("Qualification", new string[] { "TrainingCourseFrequencyLength", "TrainingCourseFrequencyPeriod" })]
        public DateTime? NextTrainingDueDate
        {
            get
            {
                if (TrainingFrom != null && Qualification != null)
                {
                    if (Qualification.TrainingCourseFrequencyLength > 0)
                    {
                        return TQualification.TrainingFrequency_CalcNextDate(TrainingFrom.Value, Qualification.TrainingCourseFrequencyLength, Qualification.TrainingCourseFrequencyPeriod);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns false both when the qualification is not F-Gas and when no Qualification is
        /// loaded, so false does not tell the two cases apart.
        /// </summary>
        [XPropertyDependency("Qualification", new string[] { "IsFGas" })]
        public bool IsFGas
        {
            get
            {
                if (Qualification != null && Qualification.IsFGas)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Compares whole days only, so an item whose ValidTo is today is not yet expired and
        /// becomes expired the next day; a missing ValidTo never counts as expired.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ValidTo" })]
        [GarroraReportOptions(true, true, "Expired")]
        public bool Expired
        {
            get
            {
                if (ValidTo.HasValue)
                {
                    return DateTime.Today.Date > ValidTo.Value.Date;
                }
                return false;
            }
        }

        /// <summary>
        /// The pipe-separated lists pair ForeignID with ID and ForeignTable with a literal
        /// "[QualificationItem]", so only documents attached to qualification items are joined.
        /// </summary>
        [XForeignKey("Document", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[QualificationItem]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XDocument> Documents
        {
            get;
            private set;
        }

        /// <summary>
        /// The flag and the backing string form the cache for DocumentsAsString; once the flag is
        /// true, later reads return the stored string without looking at Documents again.
        /// </summary>
        private bool DocumentsAsString_CACHED = false;
        private string _DocumentsAsString = null;
        /// <summary>
        /// With no documents the result is empty, and with one it is that document's Filename as
        /// is. With more than one it is a count prefix followed by the non-empty filenames joined
        /// by MULTIPLE_SEPARATOR. For example, filenames a.pdf, an empty one and c.pdf give "(x3)
        /// a.pdf", then the separator, then c.pdf; the empty filename still counts in the prefix.
        /// </summary>
        [XPropertyDependency("Documents", new string[] { "ID", "Filename" })]
        [GarroraReportOptions(true, false, "Documents")]
        public string DocumentsAsString
        {
            get
            {
                if (DocumentsAsString_CACHED == false)
                {
                    if (this.Documents == null || this.Documents.Count == 0)
                    {
                        this._DocumentsAsString = "";
                    }
                    else if (this.Documents.Count == 1)
                    {
                        this._DocumentsAsString = this.Documents[0].Filename;
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("(x" + this.Documents.Count.ToString() + ") ");
                        // firstDone stays true until the first non-empty filename is appended, so
                        // the separator goes only between names and never before the first.
                        bool firstDone = true;
                        foreach (XDocument c in this.Documents)
                        {
                            if (!String.IsNullOrEmpty(c.Filename))
                            {
                                sb.Append((firstDone) ? c.Filename : MULTIPLE_SEPARATOR + c.Filename);
                                firstDone = false;
                            }
                        }
                        this._DocumentsAsString = sb.ToString();
                    }
                    DocumentsAsString_CACHED = true;
                }
                return _DocumentsAsString;
            }
        }


        /// <summary>
        /// Unlike the other related objects, Qualification has a public setter, so code outside
        /// this class can replace it; most of the Qualification-based properties below read from
        /// whichever object is assigned.
        /// </summary>
        [XPropertyDependency("this", new string[] { "QualificationID" })]
        [XForeignKey("Qualification", "ID", "QualificationID", eXReadOption.Active, eXJoinType.LEFT)]
        public XQualification Qualification
        {
            get;
            set;
        }

        [GarroraReportOptions(true, false, "Training Provider")]
        [XPropertyDependency("TrainingProvider", new string[] { "DisplayName" })]
        public string TrainingProviderName
        {
            get
            {
                if (this.TrainingProvider != null)
                {
                    return this.TrainingProvider.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// The training provider is a company read with the ActiveAndArchived option, while
        /// Qualification and QualificationLevel use Active.
        /// </summary>
        [XForeignKey("Company", "ID", "TrainingCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XCompany TrainingProvider
        {
            get;
            private set;
        }



        /// <summary>
        /// The extra select fragment adds a literal "[Contact]" column named WhatIAm, and the key
        /// pairs WhatIAm with ForeignTable alongside ID with ForeignID; UserObjectCompany does the
        /// same with "[Company]".
        /// </summary>
        [XForeignKey("Contact", "ID|WhatIAm", "ForeignID|ForeignTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Contact]' AS [WhatIAm]")]
        public XContact UserObjectContact
        {
            get;
            private set;
        }

        /// <summary>
        /// Is null when no contact owner is loaded, which keeps "not a contact" apart from "still
        /// employed" (false).
        /// </summary>
        [XPropertyDependency("UserObjectContact", new string[] { "NoLongerEmployed" })]
        [GarroraReportOptions(true, true, "Contact No Longer Employed")]
        public bool? ContactNoLongerEmployed
        {
            get
            {
                if (UserObjectContact != null)
                {
                    return UserObjectContact.NoLongerEmployed;
                }
                return null;
            }
        }

        [XForeignKey("Company", "ID|WhatIAm", "ForeignID|ForeignTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Company]' AS [WhatIAm]")]
        public XCompany UserObjectCompany
        {
            get;
            private set;
        }

        /// <summary>
        /// A company owner takes precedence over a contact owner; when neither is loaded the result
        /// is empty.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ForeignTable", "ForeignID" })]
        [XPropertyDependency("UserObjectContact", new string[] { "FullName" })]
        [XPropertyDependency("UserObjectCompany", new string[] { "CompanyName" })]
        [GarroraReportOptions(true, true, "Name")]
        public string UserObjectDisplayValue
        {
            get
            {
                if (UserObjectCompany != null)
                {
                    return this.UserObjectCompany.CompanyName;
                }
                if (UserObjectContact != null)
                {
                    return this.UserObjectContact.FullName;
                }
                return "";
            }
        }

        /// <summary>
        /// Uses the same precedence as UserObjectDisplayValue, so a company owner reports
        /// "Supplier" and a contact owner "Engineer", and the two properties always describe the
        /// same owner.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ForeignTable", "ForeignID" })]
        [XPropertyDependency("UserObjectContact", new string[] { "FullName" })]
        [XPropertyDependency("UserObjectCompany", new string[] { "CompanyName" })]
        [GarroraReportOptions(true, true, "Type (Engineer/Supplier)")]
        public string UserObjectType
        {
            get
            {
                if (UserObjectCompany != null)
                {
                    return "Supplier";
                }
                if (UserObjectContact != null)
                {
                    return "Engineer";
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Qualification Description/Title")]
        [XPropertyDependency("Qualification", new string[] { "Title" })]
        public string QualificationTitle
        {
            get
            {
                if (Qualification != null) // null check
                {
                    return Qualification.Title;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Qualification Reference")]
        [XPropertyDependency("Qualification", new string[] { "Reference" })]
        public string QualificationReference
        {
            get
            {
                if (Qualification != null) // null check
                {
                    return Qualification.Reference;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Regulation")]
        [XPropertyDependency("Qualification", new string[] { "RegulationDescription" })]
        public string QualificationRegulation
        {
            get
            {
                if (Qualification != null) // null check
                {
                    return Qualification.RegulationDescription;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Regulation Website")]
        [XPropertyDependency("Qualification", new string[] { "RegulationURL" })]
        public string QualificationRegulationURL
        {
            get
            {
                if (Qualification != null) // null check
                {
                    return Qualification.RegulationURL;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Level/Achievement")]
        [XPropertyDependency("QualificationLevel", new string[] { "Description" })]
        public string QualificationLevelDescription
        {
            get
            {
                if (QualificationLevel != null) // null check
                {
                    return QualificationLevel.Description;
                }
                return "";
            }
        }

        [XForeignKey("QualificationLevel", "ID", "QualificationLevelID", eXReadOption.Active, eXJoinType.LEFT)]
        public XQualificationLevel QualificationLevel
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Accreditation Body")]
        [XPropertyDependency("Qualification", new string[] { "AccreditingCompanyName" })]
        public string QualificationAccreditingCompany
        {
            get
            {
                if (Qualification != null) // null check
                {
                    return Qualification.AccreditingCompanyName;
                }
                return "";
            }
        }
        #endregion XProperties

        /// <summary>
        /// Reads the five single related objects and the Documents list into this item; the name
        /// strings match the property names that the attributes above use, so a renamed property
        /// needs its string changed too.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XQualificationItem, XCompany>(path, stuff, "UserObjectCompany", true);
            ReadSingleton<XQualificationItem, XContact>(path, stuff, "UserObjectContact", true);
            ReadSingleton<XQualificationItem, XQualification>(path, stuff, "Qualification", true);
            ReadSingleton<XQualificationItem, XQualificationLevel>(path, stuff, "QualificationLevel", true);
            ReadSingleton<XQualificationItem, XCompany>(path, stuff, "TrainingProvider", true);
            ReadList<XQualificationItem, XDocument>(path, stuff, "Documents", true);
        }

        /// <summary>
        /// Only the listed column names are assigned, and any other field name falls through the
        /// switch unchanged; QualificationID and QualificationLevelID loaded here are the keys that
        /// the Qualification and QualificationLevel joins use.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem current in nonXBaseFieldItems)
            {
                switch (current.FieldName)
                {
                    case "QualificationID":
                        this.QualificationID = XBase.XAssignValue(this.QualificationID, dr[current.Ordinal]);
                        break;

                    case "QualificationLevelID":
                        this.QualificationLevelID = XBase.XAssignValue(this.QualificationLevelID, dr[current.Ordinal]);
                        break;

                    case "ForeignID":
                        this.ForeignID = XBase.XAssignValue(this.ForeignID, dr[current.Ordinal]);
                        break;

                    case "ForeignTable":
                        this.ForeignTable = XBase.XAssignValue(this.ForeignTable, dr[current.Ordinal]);
                        break;

                    case "ValidFrom":
                        this.ValidFrom = XBase.XAssignValue(this.ValidFrom, dr[current.Ordinal]);
                        break;

                    case "ValidTo":
                        this.ValidTo = XBase.XAssignValue(this.ValidTo, dr[current.Ordinal]);
                        break;

                    case "TrainingFrom":
                        this.TrainingFrom = XBase.XAssignValue(this.TrainingFrom, dr[current.Ordinal]);
                        break;

                    case "TrainingTo":
                        this.TrainingTo = XBase.XAssignValue(this.TrainingTo, dr[current.Ordinal]);
                        break;

                    case "TrainingReference":
                        this.TrainingReference = XBase.XAssignValue(this.TrainingReference, dr[current.Ordinal]);
                        break;
                    case "NextTrainingDate":
                        this.NextTrainingDate = XBase.XAssignValue(this.NextTrainingDate, dr[current.Ordinal]);
                        break;
                        
                }
            }
        }
    }
}
