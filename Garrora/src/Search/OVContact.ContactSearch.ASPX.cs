/*
 * Declares the searchable columns of the CertificateNumber table and, in VerifiedTemplate, of the
 * _VERIFIEDTEMPLATE_VerifiedTemplate table. Each constant packs a GUI label, a type, a table and a
 * column into one '|'-separated string. The VerifiedTemplate strings build their table segment
 * from verifiedTemplateTable, and TCertificateNumberSearch joins that table only when one of them
 * is used.
 */
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;
using Garrora.Email;



namespace Garrora.Search
{
    public class TCertificateNumberField : TSearchableFieldClass
    {
		public const string certificateNumberTable = "CertificateNumber";
		public const string verifiedTemplateTable = "_VERIFIEDTEMPLATE_VerifiedTemplate";

        /// <summary>
        /// This formats is as follows: Description in GUI | type | fieldValue in database | databaseFieldName in database table | GUIRenderMethodKey
        /// </summary>
		[GarroraCanFilter]
		public const string ID = "ID|(int)|CertificateNumber|ID";
		[GarroraCanFilter]
		public const string SchemaGUID = "SchemaGUID|(string)|CertificateNumber|SchemaGUID";
		[GarroraCanFilter]
		public const string Used = "Used|(bool)|CertificateNumber|Used";
		[GarroraCanFilter]
		public const string CreatedFromOrderNumber = "CreatedFromOrderNumber|(string)|CertificateNumber|CreatedFromOrderNumber";
		[GarroraCanFilter]
		public const string Number = "Number|(int)|CertificateNumber|Number";
		[GarroraCanFilter]
		public const string SOID = "Soap Order ID|(int)|CertificateNumber|SOID";

        public class VerifiedTemplate
		{
			/// <summary>
			/// These labels carry a "Template" prefix; ID and SchemaGUID also name
			/// CertificateNumber columns, so without it the GUI labels would read the same.
			/// </summary>
			[GarroraCanFilter(false, true)]
			public const string ID = "Template ID|(int)|" + verifiedTemplateTable + "|ID";
			[GarroraCanFilter(false, true)]
			public const string ShortCode = "Short Code|(string)|" + verifiedTemplateTable + "|ShortCode";
		    [GarroraCanFilter(false, true)]
			public const string SchemaGUID = "Template SchemaGUID|(string)|" + verifiedTemplateTable + "|SchemaGUID";
		}

        public TCertificateNumberField()
        {
        }

    }
}
