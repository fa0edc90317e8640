using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{

    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TRefrigerentAllocationField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string refrigerentAllocationTable = "RefrigerantAllocation";

        // Joined tables::
        public const string originRefrigerantSystemTable = "_ORIGINREFRIGERANTSYSTEM_RefrigerationSystem";
        /// <summary>
        /// Join alias for the destination system. It must stay equal to the
        /// "_DESTREFRIGERANTSYSTEM_" prefix plus "RefrigerationSystem" that GetJoins passes to
        /// AddJoinItem, because the ON clause and the DestinationRefrigerantSystem_DoNotUseDirectly
        /// fields refer to the table by this name.
        /// </summary>
        public const string destRefrigerantSystemTable = "_DESTREFRIGERANTSYSTEM_RefrigerationSystem";

        // virtual fields ::
        public const string VIRTUAL_FGAS_ORIGIN_CYLINDER = "***VIRTUAL_FGAS_ORIGIN_CYLINDER";
        /// <summary>
        /// Virtual column names start with "***". They sit in the column slot of a field string
        /// instead of a real RefrigerantAllocation column, so they must not be renamed to match a
        /// real column.
        /// </summary>
        public const string VIRTUAL_FGAS_ORIGIN_SUPPLIER = "***VIRTUAL_FGAS_ORIGIN_SUPPLIER";
        public const string VIRTUAL_FGAS_ORIGIN_SYSTEM = "***VIRTUAL_FGAS_ORIGIN_SYSTEM";

        /// <summary>
        /// The destination markers pair one for one with the origin markers above, so a new origin
        /// marker needs a matching destination marker.
        /// </summary>
        public const string VIRTUAL_FGAS_DESTINATION_CYLINDER = "***VIRTUAL_FGAS_DESTINATION_CYLINDER";
        public const string VIRTUAL_FGAS_DESTINATION_SUPPLIER = "***VIRTUAL_FGAS_DESTINATION_SUPPLIER";
        public const string VIRTUAL_FGAS_DESTINATION_SYSTEM = "***VIRTUAL_FGAS_DESTINATION_SYSTEM";

        /// <summary>
        /// LocationVehicleID places this marker in its column slot, so renaming the marker changes
        /// that field as well.
        /// </summary>
        public const string VIRTUAL_FGAS_LOCATION_VEHICLE = "***VIRTUAL_FGAS_LOCATION_VEHICLE";

        /// <summary>
        /// The combined origin-or-destination markers back the "(to/from)" fields further down.
        /// </summary>
        public const string VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_CYLINDER = "***VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_CYLINDER";
        public const string VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SYSTEM = "***VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SYSTEM";
        public const string VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SUPPLIER = "***VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SUPPLIER";

        /// <summary>
        /// The refrigeration-system markers are used by the RefrigerantSystem nested class and by
        /// CustomerRemoteSearchField. The location marker backs LocationAddressID and the company
        /// marker backs CompanyID.
        /// </summary>
        public const string VIRTUAL_REFRIGERANTSYSTEM_LOCATION_ID = "***VIRTUAL_REFRIGERANTSYSTEM_LOCATION_ID";
        public const string VIRTUAL_REFRIGERANTSYSTEM_COMPANY_ID = "***VIRTUAL_REFRIGERANTSYSTEM_COMPANY_ID";


        /// <summary>
        /// Search field for ID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|RefrigerantAllocation|ID";

        /// <summary>
        /// Search field for LocationForeignTable, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string LocationForeignTable = "LocationForeignTable|(string)|RefrigerantAllocation|LocationForeignTable";

        /// <summary>
        /// Search field for LocationID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string LocationID = "LocationID|(int)|RefrigerantAllocation|LocationID";

        /// <summary>
        /// Search field for TransactionType, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string TransactionType = "Direction|(int)|RefrigerantAllocation|TransactionType|FGAS_TRANSACTIONTYPE_DROPDOWN";

        /// <summary>
        /// Search field for TransactionGroupingType, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string TransactionGroupingType = "Log Type|(int)|RefrigerantAllocation|TransactionGroupingType|FGAS_TRANSACTIONGROUPINGTYPE_DROPDOWN";

        /// <summary>
        /// Search field for AllocationDate, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string AllocationDate = "Allocation Date|(datetime)|RefrigerantAllocation|AllocationDate";

        /// <summary>
        /// Search field for LocationVehicleID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string LocationVehicleID = "Vehicle|(int)|RefrigerantAllocation|***VIRTUAL_FGAS_LOCATION_VEHICLE|VEHICLE_SELECT_BUTTON";

        /// <summary>
        /// Search field for EngineerID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string EngineerID = "Engineer|(int)|RefrigerantAllocation|EngineerID|ENGINEER_DROPDOWN";

        /// <summary>
        /// Search field for OriginCylinderID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginCylinderID = "Cylinder (to)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_ORIGIN_CYLINDER + "|CYLINDER_SELECT_BUTTON";

        /// <summary>
        /// Search field for OriginSystemID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginSystemID = "System (to)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_ORIGIN_SYSTEM + "|REFRIGERANT_SYSTEM_SELECT_BUTTON";

        /// <summary>
        /// Search field for OriginSupplierID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginSupplierID = "Supplier (to)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_ORIGIN_SUPPLIER + "|SUPPLIER_SELECT_BUTTON";

        /// <summary>
        /// Search field for DestinationCylinderID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string DestinationCylinderID = "Cylinder (from)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_DESTINATION_CYLINDER + "|CYLINDER_SELECT_BUTTON";

        /// <summary>
        /// Search field for DestinationSystemID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string DestinationSystemID = "System (from)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_DESTINATION_SYSTEM + "|REFRIGERANT_SYSTEM_SELECT_BUTTON";

        /// <summary>
        /// Search field for DestinationSupplierID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string DestinationSupplierID = "Supplier (from)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_DESTINATION_SUPPLIER + "|SUPPLIER_SELECT_BUTTON";

        /// <summary>
        /// Search field for OriginOrDestinationCylinderID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginOrDestinationCylinderID = "Cylinder (to/from)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_CYLINDER + "|CYLINDER_SELECT_BUTTON";

        /// <summary>
        /// Search field for OriginOrDestinationSystemID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginOrDestinationSystemID = "System (to/from)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SYSTEM + "|REFRIGERANT_SYSTEM_SELECT_BUTTON";

        /// <summary>
        /// Search field for OriginOrDestinationSupplierID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginOrDestinationSupplierID = "Supplier (to/from)|(int)|RefrigerantAllocation|" + VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SUPPLIER + "|SUPPLIER_SELECT_BUTTON";

        /// <summary>
        /// Search field for OriginTable
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string OriginTable = "Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN";

        /// <summary>
        /// Search field for DestinationTable
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string DestinationTable = "Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN";

        /// <summary>
        /// Search field for OriginID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string OriginID = "OriginID|(int)|RefrigerantAllocation|OriginID";

        /// <summary>
        /// Search field for DestinationID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string DestinationID = "DestinationID|(int)|RefrigerantAllocation|DestinationID";

        /// <summary>
        /// Used to override field used to filter, when using buttons that allow filtering on custom criteria
        /// </summary>
        public override string CustomerRemoteSearchField
        {
            // The returned string is character for character the same as
            // RefrigerantSystem.CompanyID. Keep the two in step, or the customer button and the
            // field class will point at different criteria.
            get
            {
                // Because the table slot is RefrigerantAllocation and the column slot is a virtual
                // marker, filtering on this field relies on GetJoins adding both system joins.
                return "System Customer|(int)|RefrigerantAllocation|" + VIRTUAL_REFRIGERANTSYSTEM_COMPANY_ID + "|CUSTOMER_SELECT_BUTTON";
            }
        }

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TRefrigerentAllocationField()
        {
        }

        /// <summary>
        /// Part 2 - telling the system what 'real' table fields are joined and are relevant to our virtual fields
        /// </summary>
        public class RefrigerantSystem
        {
            /// <summary>
            /// Search field for the customer of the refrigeration system
            /// </summary>
            [GarroraCanFilter]
            public const string CompanyID = "System Customer|(int)|RefrigerantAllocation|" + VIRTUAL_REFRIGERANTSYSTEM_COMPANY_ID + "|CUSTOMER_SELECT_BUTTON";

            /// <summary>
            /// Search field for the site address of the refrigeration system
            /// </summary>
            [GarroraCanFilter]
            public const string LocationAddressID = "System Location (Site)|(int)|RefrigerantAllocation|" + VIRTUAL_REFRIGERANTSYSTEM_LOCATION_ID + "|COMPANY_ADDRESS_SELECT_BUTTON";
        }

        /// <summary>
        /// Destination RefrigerantSystem join table field convenience mapping
        /// </summary>
        public class DestinationRefrigerantSystem_DoNotUseDirectly
        {
            /// <summary>
            /// _DESTREFRIGERANTSYSTEM_RefrigerationSystem.CompanyID
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string CompanyID = "CompanyID|(int)|" + destRefrigerantSystemTable + "|CompanyID";

            /// <summary>
            /// _DESTREFRIGERANTSYSTEM_RefrigerationSystem.LocationAddressID
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string LocationAddressID = "LocationAddressID|(int)|" + destRefrigerantSystemTable + "|LocationAddressID";
        }


        /// <summary>
        /// Origin RefrigerantSystem join table field convenience mapping
        /// </summary>
        public class OriginRefrigerantSystem_DoNotUseDirectly
        {
            /// <summary>
            /// _ORIGINREFRIGERANTSYSTEM_RefrigerationSystem.CompanyID
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string CompanyID = "CompanyID|(int)|" + originRefrigerantSystemTable + "|CompanyID";

            /// <summary>
            /// _ORIGINREFRIGERANTSYSTEM_RefrigerationSystem.LocationAddressID
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string LocationAddressID = "LocationAddressID|(int)|" + originRefrigerantSystemTable + "|LocationAddressID";
        }
    }

    /// <summary>
    /// Class used to create search queries against the database server. The actual SQL query is created locally. Queries are translated and built to SQL and executed on the database server.
    /// </summary>
    public class RefrigerentAllocationSearch : TSearch
    {
        /// <summary>
        /// Subclasses need to overload this function to specify which tables show archived data in the lookups for SELECT queries
        /// </summary>
        /// <returns>The list of tables showing archived data</returns>
        protected override List<string> TablesShowingArchivedData()
        {
            // Address and RefrigerationSystem are the tables that can be joined or looked up from
            // here. Removing one hides archived rows of that table from the SELECT lookups.
            return new List<string>() { "Address", "RefrigerationSystem" };
        }

        /// <summary>
        /// This function returns the naming of the primary methoding getting list returned
        /// </summary>
        /// <returns></returns>
        protected override string GetPrimaryTableName()
        {
            // The primary table is the one named "RefrigerantAllocation" in
            // refrigerentAllocationTable. The ON clauses in GetJoins reference it by that
            // constant, so the two must agree.
            return TRefrigerentAllocation.DatabaseTableName;
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the TBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetTBaseType_For_GetList()
        {
            // The search materialises its results as this type.
            return typeof(TRefrigerentAllocation);
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the VBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetVBaseType_For_GetList()
        {
            // Returning null means no VBase type is supplied for GetList.
            return null;
        }

        /// <summary>
        /// <b>Not Normally Used</b>
        /// 
        /// <para>
        /// IF you are using a SearchCriteria term (TSearchCriteriaItem) in your customised search class (that derives from TSearch) on a column which requires joins, then
        /// you need to override and implement this method.
        /// </para>
        /// 
        /// <para>
        /// The purpose of this method is so that you can perform a check against the search criteria and populate the join tables or join 'on' SQL clauses when the table that you require
        /// is not automatically available.
        /// </para>
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // A group only holds other items, so the method recurses into it. Nesting of any depth
            // is walked, and an empty group adds no joins.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                    GetJoins(searchItem, joinTables, joinOnClauses);
            }
            else if (item is TSearchCriteriaItem)
            {
                // A criteria item is the only place where a field string, and so a need for a
                // join, can appear.
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                {
                    // Fields from RefrigerantSystem match both this test and the destination test
                    // below. That is deliberate: a system customer or site can sit on either end
                    // of an allocation, so both joins are added for them.
                    if (IsFieldInClass(typeof(TRefrigerentAllocationField.OriginRefrigerantSystem_DoNotUseDirectly), searchCriteriaItem.Field) || IsFieldInClass(typeof(TRefrigerentAllocationField.RefrigerantSystem), searchCriteriaItem.Field))
                    {
                        // The ON clause is only added when AddJoinItem returns true. This keeps
                        // the alias and its clause added together, once per call that returns
                        // true.
                        if (AddJoinItem(joinTables, "_ORIGINREFRIGERANTSYSTEM_", "RefrigerationSystem", true))
                        {
                            // The origin system is linked through RefrigerantAllocation.OriginID.
                            // Example: OriginID 12 joins the RefrigerationSystem row with ID 12
                            // under the origin alias.
                            AddOnClauses(joinOnClauses, new string[] { "[" + TRefrigerentAllocationField.originRefrigerantSystemTable + "].[ID]=[" + TRefrigerentAllocationField.refrigerentAllocationTable + "].[OriginID]" });
                        }
                    }

                    // This is a separate "if", not an "else if", so that a RefrigerantSystem field
                    // adds the destination join as well as the origin join.
                    if (IsFieldInClass(typeof(TRefrigerentAllocationField.DestinationRefrigerantSystem_DoNotUseDirectly), searchCriteriaItem.Field) || IsFieldInClass(typeof(TRefrigerentAllocationField.RefrigerantSystem), searchCriteriaItem.Field))
                    {
                        // The prefix here, followed by "RefrigerationSystem", must give exactly
                        // destRefrigerantSystemTable.
                        if (AddJoinItem(joinTables, "_DESTREFRIGERANTSYSTEM_", "RefrigerationSystem", true))
                        {
                            // The destination system is linked through
                            // RefrigerantAllocation.DestinationID, mirroring the origin join
                            // above.
                            AddOnClauses(joinOnClauses, new string[] { "[" + TRefrigerentAllocationField.destRefrigerantSystemTable + "].[ID]=[" + TRefrigerentAllocationField.refrigerentAllocationTable + "].[DestinationID]" });
                        }
                    }
                }
            }
        }
    }
}
