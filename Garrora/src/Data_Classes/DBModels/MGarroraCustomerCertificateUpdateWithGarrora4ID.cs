/*
 * Lists certificate update rows joined to their live customer, adding the customer's Garrora4 ID
 * and company name. It can return them for all customers or for one customer and one application
 * flavour. Both queries pass through MDBGetter, which maps the aliased columns and the update
 * table's own columns from U.* onto the properties.
 */
using System.Collections.Generic;

namespace Garrora.Data_Classes.DBModels
{
    /// <summary>
    /// Certificate update row joined to its customer's Garrora4 ID and company name.
    /// </summary>
    public class MGarroraCustomerCertificateUpdateWithGarrora4ID : MBase
    {
        public int ID { get; set; }
        public int GarroraCustomerID { get; set; }
        public int UpdateChannel { get; set; }
        public Core.eMinorFlavour ApplicationFlavour { get; set; }
        public string ProductCode { get; set; }
        public int Features { get; set; }
        public string CustomerName { get; set; }
        public string RunningVersion { get; set; }
        public int Garrora4ID { get; set; }

        public static List<MGarroraCustomerCertificateUpdateWithGarrora4ID> GetList()
        {
            // The inner join drops customers that have no live update, as well as updates whose
            // customer is archived or deleted.
            var sql = $@"Select CC.CustomerID_INCLIK4_DB as Garrora4ID, CC.CompanyName as CustomerName, U.* From GarroraCustomer As CC Inner Join(Select* From GarroraCustomerCertificateUpdate Where Archived = 0 And Deleted = 0) As U On U.GarroraCustomerID = CC.ID Where CC.Archived = 0 And CC.Deleted = 0";
            var MDBGetter = new MDBGetter<MGarroraCustomerCertificateUpdateWithGarrora4ID>();
            return MDBGetter.GetList(sql);
        }

        /// <summary>
        /// Restricts the list to one customer's Garrora4 ID and one application flavour.
        /// </summary>
        public static List<MGarroraCustomerCertificateUpdateWithGarrora4ID> GetList(int garrora4ID, Core.eMinorFlavour minorFlavour) 
        {
            // The flavour is matched by its enum member name as text, and garrora4ID is compared
            // with CustomerID_INCLIK4_DB, the column aliased as Garrora4ID.
            var sql = $"Select CC.CustomerID_INCLIK4_DB as Garrora4ID, CC.CompanyName as CustomerName, U.* From GarroraCustomer As CC Inner Join(Select* From GarroraCustomerCertificateUpdate Where Archived = 0 And Deleted = 0) As U On U.GarroraCustomerID = CC.ID " +
                        $"Where CC.CustomerID_INCLIK4_DB = {garrora4ID} and u.ApplicationFlavour = '{minorFlavour.ToString()}' and CC.Archived = 0 And CC.Deleted = 0";
            var MDBGetter = new MDBGetter<MGarroraCustomerCertificateUpdateWithGarrora4ID>();
            return MDBGetter.GetList(sql);
        }
    }
}
