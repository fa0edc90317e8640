/*
 * Maps rows that link a certificate schema to either a single customer or a customer group, and
 * LinkType decides which ID applies. Every public query builds SQL text with Sql.Format, usually
 * with a {!dad} token, and passes it to the private GetList. GetList reads rows through TSuperBase
 * and fills each object through LoadData and LoadDataSpecific. The customer-and-flavour GetList
 * merges company links for the given customers with group links whose group has the given flavour.
 * GetLinksForCertPackCustomers reaches group links through verified template packs and carries
 * each pack's GUID. GetSingleLink returns only the first match, or null when nothing matches.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Sql;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace Garrora.Data
{
    /// <summary>
    /// Represents link between a GarroraCustomer/GarroraGroup and a Certificate
    /// </summary>
    public class GalbeZoCustomerCertificateLink : TBase
    {
        /// <summary>
        /// Linked item type for GarroraCustomerCertificateLink
        /// </summary>
        public enum eLinkType
        {
            /// <summary>
            /// UpdateSpecific stores these names as text, and the queries compare against the
            /// literals 'Company' and 'Group'. Renaming a member therefore breaks saving, loading
            /// and every filter.
            /// </summary>
            Company = 0,
            Group = 1
        }

        /// <summary>
        /// Company links use GarroraCustomerID and Group links use GroupID; LinkType decides which
        /// one applies.
        /// </summary>
        private eLinkType _LinkType;

        private int _GarroraCustomerID;

        private int _GroupID;

        private Core.eMinorFlavour _ApplicationFlavour;

        /// <summary>
        /// GetSingleLink matches links against this value.
        /// </summary>
        private string _SchemaGuid;

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        /// <summary>
        /// FK to GarroraCustomer.ID
        /// </summary>
        public int GarroraCustomerID
        {
            get
            {
                return _GarroraCustomerID;
            }

            set
            {
                if (propertyChangeChecks(this, _GarroraCustomerID, value, nameof(GarroraCustomerID)))
                {
                    _GarroraCustomerID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// FK to GarroraCustomerCertificateGroup.ID
        /// </summary>
        public int GroupID
        {
            get
            {
                return _GroupID;
            }

            set
            {
                if (propertyChangeChecks(this, _GroupID, value, nameof(GroupID)))
                {
                    _GroupID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("LinkType")]
        public eLinkType LinkType
        {
            get
            {
                return _LinkType;
            }

            set
            {
                if (propertyChangeChecks(this, _LinkType, value, nameof(LinkType)))
                {
                    _LinkType = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ApplicationFlavour")]
        public Core.eMinorFlavour ApplicationFlavour
        {
            get
            {
                return _ApplicationFlavour;
            }

            set
            {
                if (propertyChangeChecks(this, _ApplicationFlavour, value, nameof(ApplicationFlavour)))
                {
                    _ApplicationFlavour = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("SchemaGuid")]
        public string SchemaGuid
        {
            get
            {
                return _SchemaGuid;
            }

            set
            {
                if (propertyChangeChecks(this, _SchemaGuid, value, nameof(SchemaGuid)))
                {
                    _SchemaGuid = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// GroupName, CompanyName and PackGuid are never saved. Of the three, LoadDataSpecific
        /// fills only PackGuid, from a PackageGUID column.
        /// </summary>
        public string GroupName { get; set; }

        public string CompanyName { get; set; }

        public string PackGuid { get; set; }

        /// <summary>
        /// A Company link returns CompanyName and any other type returns GroupName. The result is
        /// null when the matching name was never set.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (LinkType == eLinkType.Company)
                {
                    return CompanyName;
                }
                return GroupName;
            }
        }

        public override string ToString()
        {
            // For example, a link with SchemaGuid "abc" and GroupID 7 gives the flavour's enum
            // name followed by "|abc|7".
            return string.Format("{0}|{1}|{2}", ApplicationFlavour, SchemaGuid, GroupID);
        }

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerCertificateLink)].DatabaseTable;

        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerCertificateLink)].FriendlyName;

        /// <summary>
        /// Passing -1 skips the database read in the main constructor.
        /// </summary>
        public GalbeZoCustomerCertificateLink() : this(-1, TBase.eReadOptions.none)
        {
        }

        public GalbeZoCustomerCertificateLink(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            // Only positive IDs load a row. Any other value leaves a new, unsaved link.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public static List<GalbeZoCustomerCertificateLink> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        public static List<GalbeZoCustomerCertificateLink> GetList(List<int> garroraCustomerIDs, string ApplicationFlavour, int? groupID = null)
        {
            string SQLtextGroup;
            // Doubling single quotes lets the flavour sit inside the quoted SQL literal. A null
            // flavour stays null.
            string safeFlavour = ApplicationFlavour?.Replace("'", "''");
            // With no groupID, every group link whose group has the flavour is returned. With a
            // groupID, the join is also limited to that one group.
            if (!groupID.HasValue)
            {
                SQLtextGroup = Sql.Format("select {0}.* from {0} inner join {2} on ({2}.ID = {0}.GroupID and {0}.LinkType = 'Group' and {2}.ApplicationFlavour='{1}') {!dad}", true, DatabaseTableName, DatabaseTableName, safeFlavour, GalbeZoCustomerCertificateGroup.DatabaseTableName);
            }
            else
            {
                SQLtextGroup = Sql.Format("select {0}.* from {0} inner join {2} on ({2}.ID = {0}.GroupID and {0}.LinkType = 'Group' and {0}.GroupID={3} and {2}.ApplicationFlavour='{1}') {!dad}", true, DatabaseTableName, DatabaseTableName, safeFlavour, GalbeZoCustomerCertificateGroup.DatabaseTableName, groupID.Value);
            }
            TSuperBase.DBGCallback?.Invoke("SQL GROUP = " + SQLtextGroup);
            List<GalbeZoCustomerCertificateLink> groupList = GetList(SQLtextGroup);
            List<GalbeZoCustomerCertificateLink> finalList = new List<GalbeZoCustomerCertificateLink>();
            // An empty customer list skips the company query entirely, because it would otherwise
            // need an empty IN list.
            if (garroraCustomerIDs.Count > 0)
            {
                string csvGarroraCustIDs = "";
                // Joins the IDs with commas and no trailing comma. For example, [3, 8, 12] becomes
                // "3,8,12".
                for (int i = 0; i < garroraCustomerIDs.Count; i++)
                {
                    if (i < garroraCustomerIDs.Count - 1)
                    {
                        csvGarroraCustIDs = csvGarroraCustIDs + garroraCustomerIDs[i].ToString() + ",";
                    }
                    else
                    {
                        csvGarroraCustIDs = csvGarroraCustIDs + garroraCustomerIDs[i].ToString();
                    }
                }
                string SQLtextCusts = Sql.Format("select {0}.*, {1}.CompanyName as CompanyName from {0} inner join {1} on ({1}.ID = {0}.GarroraCustomerID ) where {0}.GarroraCustomerID in ({2}) and LinkType = 'Company' {!dad}", true, DatabaseTableName, DatabaseTableName, GalbeZoCustomer.DatabaseTableName, csvGarroraCustIDs, safeFlavour);
                TSuperBase.DBGCallback?.Invoke("SQL GROUP = " + SQLtextCusts);
                List<GalbeZoCustomerCertificateLink> custList = GetList(SQLtextCusts);
                finalList.AddRange(custList);
            }
            // Company links come first in the result, followed by group links.
            finalList.AddRange(groupList);
            return finalList;
        }

        /// <summary>
        /// Follows each pack link for the given customers to its pack, and then to group links
        /// whose GroupID equals the pack's CertificateGroupID. Only Group links are returned.
        /// </summary>
        public static List<GalbeZoCustomerCertificateLink> GetLinksForCertPackCustomers(List<int> cusomterIDs)
        {
            // Each Sql.Format call expands {!dad} for one table, and the three results are
            // appended to the WHERE clause.
            string dadVerifiedTemplatePack = Sql.Format(TContext.Current, false, "{!dad}", true, TVerifiedTemplatePack.DatabaseTableName);
            string dad1 = Sql.Format(TContext.Current, false, "{!dad}", true, TVerifiedTemplatePackLink.DatabaseTableName);
            string dad2 = Sql.Format(TContext.Current, false, "{!dad}", true, DatabaseTableName);
            // The PackageGUID alias is the column that LoadDataSpecific copies into PackGuid.
            return GetList(Sql.Format(@"select [GarroraCustomerCertificateLink].* , [VerifiedTemplatePack].[PackGuid] as PackageGUID from [VerifiedTemplatePackLink]
                            inner join[VerifiedTemplatePack] on([VerifiedTemplatePack].ID = [VerifiedTemplatePackLink].CertificatePackId)
                            inner Join[GarroraCustomerCertificateLink] on([GarroraCustomerCertificateLink].GroupID = [VerifiedTemplatePack].CertificateGroupID)
                            where[GarroraCustomerCertificateLink].LinkType = 'Group' and[VerifiedTemplatePackLink].GarroraCustomerID in ({0}) {1} {2} {3}", string.Join(",", cusomterIDs), dadVerifiedTemplatePack, dad1, dad2));

        }

        /// <summary>
        /// garroraCustomerorgroupID may hold one ID or a comma-separated list, because it is placed
        /// inside an IN clause. isGroup picks whether the list is matched against GroupID or
        /// GarroraCustomerID.
        /// </summary>
        public static GalbeZoCustomerCertificateLink GetSingleLink(string garroraCustomerorgroupID, string schemaGUID, bool isGroup, bool includeDeleted = false)
        {
            string sql = "Select *  from {0} Where SchemaGUID = '{1}' and ";

            if (isGroup)
                sql += "GroupID in ({2}) and LinkType = 'Group'";
            else
                sql += "GarroraCustomerID in ({2}) and LinkType = 'Company'";

            // When includeDeleted is true, the {!dad} token is left out of the query.
            if(!includeDeleted)
                sql += " {!dad}";

            // Keeps only digits, commas and spaces, so "12, 5x" becomes "12, 5". A null value
            // becomes an empty string.
            string safeIDs = new string((garroraCustomerorgroupID ?? string.Empty).Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == ' ').ToArray());
            string safeSchemaGUID = schemaGUID?.Replace("'", "''");

            List<GalbeZoCustomerCertificateLink> certlink = GetList(Sql.Format(sql, DatabaseTableName, safeSchemaGUID, safeIDs));

            // The query has no ORDER BY, so when several rows match, the database decides which
            // row comes first.
            if (certlink.Count > 0)
                return certlink[0];
            return null;
        }

        private static List<GalbeZoCustomerCertificateLink> GetList(string sqlText)
        {
            GalbeZoCustomerCertificateLink GarroraCustomerCertificateLink = new GalbeZoCustomerCertificateLink();
            List<GalbeZoCustomerCertificateLink> functionReturnValue = new List<GalbeZoCustomerCertificateLink>();
            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            // At -1 the break inside the loop never fires, so all rows are read.
            int lastN = -1;
            try
            {
                container = TSuperBase.GetListStart(sqlText);
                // A null reader gives an empty list, and GetListEnd still runs in the finally
                // block.
                if (container.dataReader == null)
                {
                    return functionReturnValue;
                }
                int childItemCount = 0;
                while (container.dataReader.Read())
                {
                    childItemCount++;
                    GarroraCustomerCertificateLink = new GalbeZoCustomerCertificateLink();
                    GarroraCustomerCertificateLink.LoadData(container.dataReader, false);
                    functionReturnValue.Add(GarroraCustomerCertificateLink);
                    if (lastN >= 0 && childItemCount >= lastN)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(container);
            }
            return functionReturnValue;
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Archive;
        }
        
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnList = new ArrayList();
            int versionNumber = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                columnList.Add(new TBase.columnInfo(nameof(GarroraCustomerID), GarroraCustomerID));
                columnList.Add(new TBase.columnInfo(nameof(SchemaGuid), SchemaGuid));
                columnList.Add(new TBase.columnInfo(nameof(GroupID), GroupID));
                // LinkType and ApplicationFlavour are written as enum names. The queries and
                // LoadDataSpecific depend on that text form.
                columnList.Add(new TBase.columnInfo(nameof(LinkType), LinkType.ToString()));
                columnList.Add(new TBase.columnInfo(nameof(ApplicationFlavour), ApplicationFlavour.ToString()));

                ID = DoUpdate(columnList, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _GarroraCustomerID = TBase.AssignValue(_GarroraCustomerID, dr["GarroraCustomerID"]);
                _SchemaGuid = TBase.AssignValue(_SchemaGuid, dr["SchemaGuid"]);
                _GroupID = TBase.AssignValue(_GroupID, dr["GroupID"]);
                string processName = string.Empty;
                try
                {
                    processName = TBase.AssignValue(processName, dr["ApplicationFlavour"]);
                    // A value that does not parse sets the field to the flavour enum's zero value.
                    // The empty catch also hides a missing column.
                    Enum.TryParse(processName, out _ApplicationFlavour);
                }
                catch {}
                string LinkType = string.Empty;
                try
                {
                    LinkType = TBase.AssignValue(LinkType, dr["LinkType"]);
                    // A value that does not parse sets the field to the zero value, which is
                    // eLinkType.Company.
                    Enum.TryParse(LinkType, out _LinkType);
                }
                catch {}
                try
                {
                    // GetOrdinal throws IndexOutOfRangeException when a query has no PackageGUID
                    // column. The exception is caught here, so PackGuid stays unset for ordinary
                    // selects.
                    if (dr.GetOrdinal("PackageGUID") > -1)
                    {
                        PackGuid = TBase.AssignValue(PackGuid, dr["PackageGUID"]);
                    }
                }
                catch (IndexOutOfRangeException) { }
            }
            catch (IndexOutOfRangeException ex)
            {
                // Reached when GarroraCustomerID, SchemaGuid or GroupID is missing, since the
                // lookups for those columns are not wrapped in their own catch.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
