/*
 * Finds certificates tied to a set of address groupings, either through the site address or
 * through the installation address. One query joins Address twice, so each row carries both
 * groupings plus a short certificate reference.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data_Classes.DBModels.ContactSync
{
    public class MContactSyncAddress_Certs : MBase
    {
        public string CertificateRef { get; set; }
        /// <summary>
        /// The grouping of the 'Site Address'
        /// </summary>
        public int AddressGrouping { get; set; }
        /// <summary>
        /// The grouping of the 'Installation Address'
        /// </summary>
        public int AddressGrouping2 { get; set; }
        public bool IsTemplate { get; set; }

        public static List<MContactSyncAddress_Certs> GetDataAssignedToAddress(IEnumerable<int> addressGroupings)
        {
            // The same grouping list fills both IN clauses, so a certificate matches on either
            // address. The inner joins drop certificates lacking either address. CertificateRef
            // joins ShortCode and CertNo with a slash, such as "EIC/1042".
            string q = Sql.Format("select A.Grouping as AddressGrouping, A2.Grouping as AddressGrouping2, C.ShortCode + '/' + C.CertNo as CertificateRef, IsTemplate " +
               "From CertificateData as C inner join Address as A on A.ID = C.AddressID inner join Address as A2 on A2.ID = C.InstallationAddressID " +
               "Where A.Grouping in ({0}) or A2.Grouping in ({0})", string.Join(",", addressGroupings));
            MDBGetter<MContactSyncAddress_Certs> g = new MDBGetter<MContactSyncAddress_Certs>();
            return g.GetList(q);
        }
    }
}
