/*
 * Reads certificate link rows, each pointing either at a customer company or at a customer group,
 * and exposes one display name for both kinds. GetList(string) runs the group query and then the
 * company query for one schema, and concatenates the results. Each query left-joins the link table
 * to the matching name table, so a link whose target row is gone still appears, with a null name.
 * The int overloads filter on GroupID or GarroraCustomerID instead of SchemaGuid.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes.DBModels
{
    public class MCertificateLink : MBase
    {
        public int ID { get; set; }
        public Core.eMinorFlavour ApplicationFlavor { get; set; }
        public int GarroraCustomerID { get; set; }
        public Garrora.Data.GalbeZoCustomerCertificateLink.eLinkType LinkType { get; set; }
        public int GroupID { get; set; }
        public string SchemaGuid { get; set; }
        public string CompanyName { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Not mapped to a column. It returns CompanyName for company links and GroupName for every
        /// other link type, so it is null when the joined name was missing.
        /// </summary>
        [NonDBProperty]
        public string Display => LinkType == Data.GalbeZoCustomerCertificateLink.eLinkType.Company ? CompanyName : GroupName;

        /// <summary>
        /// No de-duplication or sorting is done: all group links for the schema come first,
        /// followed by all company links.
        /// </summary>
        public static List<MCertificateLink> GetList(string requestGuid)
        {
            List<MCertificateLink> itemsGroup = GetListGroup(requestGuid);
            List<MCertificateLink> itemsCustomer = GetListCustomer(requestGuid);
            List<MCertificateLink> items = new List<MCertificateLink>();
            items.AddRange(itemsGroup);
            items.AddRange(itemsCustomer);
            return items;
        }

        private static List<MCertificateLink> GetListGroup(string requestGuid)
        {
            // Only GroupName is added from the joined table, and CompanyName stays unset on these
            // rows; that matches Display reading GroupName for group links.
            string q = Garrora.Data.Sql.Format("select {0}.*, {2}.GroupName as GroupName from {0} left join {2} on ({2}.ID = {0}.GroupID) where SchemaGuid='{1}' and {0}.LinkType = 'Group'  {!dad}",
                true, Data.GalbeZoCustomerCertificateLink.DatabaseTableName,
                Data.GalbeZoCustomerCertificateLink.DatabaseTableName, requestGuid, Data.GalbeZoCustomerCertificateGroup.DatabaseTableName);
            MDBGetter<MCertificateLink> g = new MDBGetter<MCertificateLink>();
            return g.GetList(q);
        }
        private static List<MCertificateLink> GetListCustomer(string requestGuid)
        {
            // Mirrors the group query for company links: the join key is GarroraCustomerID, and
            // only CompanyName is filled from the customer table.
            string q = Garrora.Data.Sql.Format("select {0}.*, {2}.CompanyName as CompanyName from {0} left join {2} on ({2}.ID = {0}.GarroraCustomerID ) where SchemaGuid = '{1}'  and LinkType = 'Company' {!dad}",
                true, Data.GalbeZoCustomerCertificateLink.DatabaseTableName,
                Data.GalbeZoCustomerCertificateLink.DatabaseTableName, requestGuid, Data.GalbeZoCustomer.DatabaseTableName);
            MDBGetter<MCertificateLink> g = new MDBGetter<MCertificateLink>();
            return g.GetList(q);
        }

        /// <summary>
        /// Matches on GroupID with no SchemaGuid condition, so it returns every group link for one
        /// group across all schemas.
        /// </summary>
        public static List<MCertificateLink> GetListGroup(int requestID)
        {
            string q = Garrora.Data.Sql.Format("select {0}.*, {2}.GroupName as GroupName from {0} left join {2} on ({2}.ID = {0}.GroupID) where GroupID='{1}' and {0}.LinkType = 'Group'  {!dad}",
                true, Data.GalbeZoCustomerCertificateLink.DatabaseTableName,
                Data.GalbeZoCustomerCertificateLink.DatabaseTableName, requestID, Data.GalbeZoCustomerCertificateGroup.DatabaseTableName);
            MDBGetter<MCertificateLink> g = new MDBGetter<MCertificateLink>();
            return g.GetList(q);
        }
        /// <summary>
        /// Keyed by GarroraCustomerID with no SchemaGuid condition, so it lists every company link
        /// for one customer, whatever the schema.
        /// </summary>
        public static List<MCertificateLink> GetListCustomer(int requestID)
        {
            string q = Garrora.Data.Sql.Format("select {0}.*, {2}.CompanyName as CompanyName from {0} left join {2} on ({2}.ID = {0}.GarroraCustomerID ) where GarroraCustomerID = '{1}'  and LinkType = 'Company' {!dad}",
                true, Data.GalbeZoCustomerCertificateLink.DatabaseTableName,
                Data.GalbeZoCustomerCertificateLink.DatabaseTableName, requestID, Data.GalbeZoCustomer.DatabaseTableName);
            MDBGetter<MCertificateLink> g = new MDBGetter<MCertificateLink>();
            return g.GetList(q);
        }
    }
}
