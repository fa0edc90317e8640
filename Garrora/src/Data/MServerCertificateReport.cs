/*
 * Counts the unused certificate numbers left for one account and company, grouped by item code and
 * schema, with the certificate type's description joined in.
 */
using Garrora.Data_Classes;
using System.Collections.Generic;

namespace Garrora.Data
{
    /// <summary>
    /// Number of unused server certificate numbers per certificate type.
    /// </summary>
    public class MServerCertificateReport : MBase
    {
        public string ItemCode { get; set; }
        public int AmountRemaining { get; set; }
        public string Description { get; set; }
        public string SchemaGUID { get; set; }

        public MServerCertificateReport()
        {
        }

        public static List<MServerCertificateReport> GetList(string accountNo, int garroraCompanyID)
        {
            string tableName = "ServerCertificateNumber";
            // {0} is the table, {1} the company ID and {2} the account number; the left join keeps
            // item codes without a CertificateTypes row, whose Description is then null.
            string sqlText = " select [{0}].ItemCode, Count([{0}].ID) as AmountRemaining ,[{0}].SchemaGUID, CertificateTypes.Description from [{0}]\r\n"
                + "  left join CertificateTypes on( [{0}].ItemCode = CertificateTypes.ItemCode)\r\n"
                + "  where\r\n"
                + "  Used = 0 and GarroraCompanyID = {1} and AccountNumber = '{2}'\r\n"
                + "  group by  [ServerCertificateNumber].ItemCode,[{0}].SchemaGuid, CertificateTypes.Description";

            var getter = new MDBGetter<MServerCertificateReport>();
            // Quotes are doubled, so O'Neil becomes O''Neil; a null account formats as empty and
            // matches only ''.
            return getter.GetList(string.Format(sqlText, tableName, garroraCompanyID, accountNo?.Replace("'", "''")));
        }
    }
}
