/*
 * Holds a read-only certificate number row. LoadDataSpecific copies its columns from a data
 * reader, and BuildResultSpecific attaches the verified template whose SchemaGUID matches the
 * row's. The three template getters pass through that template's ShortCode, Description and
 * BaseColourHex, and return an empty string when no template was joined. CertDataID ties the
 * number to its certificate row, which is the key XCertificateDataQueued uses to join it.
 */
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XCertificateNumber : XBase
    {
        /// <summary>
        /// Table name comes from the metadata registered for TCertificateNumber.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TCertificateNumber)].DatabaseTable; }
        }

        #region Fields

        [GarroraReportOptions(true, false, "Used")]
        [XField(Garrora.Enums.CertificateNumber.Used)]
        [XGroupable]
        public bool Used { get; private set; }

        /// <summary>
        /// The integer that XCertificateDataQueued.CertNo converts to text outside device mode.
        /// </summary>
        [GarroraReportOptions(true, false, "Number")]
        [XField(Garrora.Enums.CertificateNumber.Number)]
        [XGroupable]
        public int Number { get; private set; }

        /// <summary>
        /// Key used to find the matching verified template.
        /// </summary>
        [GarroraReportOptions(true, false, "SchemaGUID")]
        [XField(Garrora.Enums.CertificateNumber.SchemaGUID)]
        [XGroupable]
        public string SchemaGUID { get; private set; }

        [GarroraReportOptions(true, false, "CreatedFromOrderNumber")]
        [XField(Garrora.Enums.CertificateNumber.CreatedFromOrderNumber)]
        [XGroupable]
        public string CreatedFromOrderNumber { get; private set; }

        #endregion

        #region Foreign Keys

        /// <summary>
        /// Joins the VerifiedTemplate whose SchemaGUID equals this row's SchemaGUID; the column
        /// names are given by enum constants.
        /// </summary>
        [XForeignKey("VerifiedTemplate", Garrora.Enums.CertificateNumber.SchemaGUID, Garrora.Enums.VerifiedTemplate.SchemaGUID)]
        public Data_Classes.X.XVerifiedTemplate CertificateTemplate { get; set; }
        #endregion

        #region NonDBProperties
        [GarroraReportOptions(true, true, "ShortCode")]
        [XGroupable]
        [XPropertyDependency("CertificateTemplate", "ShortCode")]
        public string TemplatePrefix
        {
            get
            {
                // Gives "" only when no template is joined; a joined template with a null
                // ShortCode still returns null.
                if (this.CertificateTemplate != null)
                {
                    return this.CertificateTemplate?.ShortCode;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Description")]
        [XGroupable]
        [XPropertyDependency("CertificateTemplate", "Description")]
        public string TemplateDescription
        {
            get
            {
                // Same pattern as TemplatePrefix, passing through the template's Description.
                if (this.CertificateTemplate != null)
                {
                    return this.CertificateTemplate?.Description;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "BaseColourHex")]
        [XGroupable]
        [XPropertyDependency("CertificateTemplate", "BaseColourHex")]
        public string TemplateBaseColourHex
        {
            get
            {
                // Passes through the template's colour text, or "" when no template is joined.
                if (this.CertificateTemplate != null)
                {
                    return this.CertificateTemplate?.BaseColourHex;
                }
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Matched against the certificate data ID in XCertificateDataQueued's CertificateNumber
        /// join.
        /// </summary>
        [XField(Garrora.Enums.CertificateNumber.CertDataID)]
        public int CertDataID { get; private set; }

        /// <summary>
        /// No UI that uses XCertificateNumber. Use TCertificateNumber creating objects.
        /// </summary>
        public override Garrora.Search.TSearch GetSearchObject()
        {
            // Returns a new certificate number search instance on every call.
            return new Garrora.Search.TCertificateNumberSearch();
        }

        /// <summary>
        /// Matches each requested column by name and assigns it through XAssignValue; columns not
        /// handled here are skipped.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case Garrora.Enums.CertificateNumber.Number:
                        this.Number = XBase.XAssignValue(Number, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateNumber.Used:
                        this.Used = XBase.XAssignValue(Used, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateNumber.SchemaGUID:
                        this.SchemaGUID = XBase.XAssignValue(SchemaGUID, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateNumber.CreatedFromOrderNumber:
                        this.CreatedFromOrderNumber = XBase.XAssignValue(CreatedFromOrderNumber, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateNumber.CertDataID:
                        this.CertDataID = XBase.XAssignValue(CertDataID, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string must equal the CertificateTemplate property name so the joined template
            // lands in that property.
            base.ReadSingleton<XCertificateNumber, Data_Classes.X.XVerifiedTemplate>(path, stuff, "CertificateTemplate");
        }
    }
}
