/*
 * Describes the certificate data table for the schema layer. The constructor ties it to
 * TCertificateData, and Columns lists 31 nullable columns. They hold the certificate JSON, company
 * and address links, template and completion flags, dates, and server-side numbering.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class CertificateData : TableSchemaBase
    {
        /// <summary>
        /// The type given here goes to TableSchemaBase, and the constructor body sets nothing else.
        /// </summary>
        public CertificateData()
            : base(typeof(TCertificateData))
        {
        }

        /// <summary>
        /// Each access builds a new 31 by 2 array, so Columns.GetLength(0) is 31, and a caller
        /// altering the returned array does not change later reads. Every text column is bounded
        /// except CertificateJson, which is nvarchar(MAX).
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[CertificateJson]" ,"[nvarchar](MAX) NULL"},
					{ "[ShortCode]" ,"[nvarchar](100) NULL"},
					{ "[Description]" ,"[nvarchar](1000) NULL"},
					{ "[SchemaGUID]" ,"[nvarchar](100) NULL"},
					{ "[CertificateNumberID]" ,"[int] NULL"},
					{ "[SchemaCreationVersion]" ,"[int] NULL"},
					{ "[CompanyID]" ,"[int] NULL"},
					{ "[AddressID]" ,"[int] NULL"},
					{ "[InstallationCompanyID]" ,"[int] NULL"},
					{ "[InstallationAddressID]" ,"[int] NULL"},
					{ "[BaseColourHex]" ,"[nvarchar](20) NULL"},
					{ "[IsTemplate]" ,"[bit] NULL"},
					{ "[TemplateName]" ,"[nvarchar](255) NULL"},
					{ "[TemplateCategory]" ,"[nvarchar](255) NULL"},
					{ "[Complete]" ,"[bit] NULL"},
					{ "[CompleteDate]" ,"[datetime] NULL"},
					{ "[Void]" ,"[bit] NULL"},
					{ "[Verified]" ,"[bit] NULL"},
                    { "[CertificateDate]" ,"[datetime] NULL"},
                    { "[DateLastUploaded]" ,"[datetime] NULL"},
                    { "[CertNo]" ,"[nvarchar](50) NULL"},
                    { "[LogCount]" ,"[int] NULL"},
                    { "[InternalRef]" ,"[nvarchar](100) NULL"},
                    { "[Exported]" ,"[bit] NULL"},
                    { "[ProcessedVersion]" ,"[int] NULL"},
                    { "[ContractorReference]" ,"[nvarchar](200) NULL"},
                    { "[ServerCertificateNumber]" ,"[int] NULL"},
                    { "[ServerCertificateID]" ,"[int] NULL"},
                    { "[CertificateDataHash]" ,"[nvarchar](256) NULL"},
					{ "[JobNumber]" ,"[int] NULL"},
					{ "[WorkCompleteDate]" ,"[datetime] NULL"},
                };
    }
}
