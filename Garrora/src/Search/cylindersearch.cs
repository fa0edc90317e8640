/*
 * Lists the cylinder columns a user can filter on, and a search over TCylinder records. Every
 * field string names the Cylinder table. GetJoins walks nested criteria groups down to each item.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TCylinderField : TSearchableFieldClass
    {
        /// <summary>
        /// All field strings below are built from this name at compile time, so renaming it changes
        /// every one of them.
        /// </summary>
        public const string cylindertable = "Cylinder";

        /// <summary>
        /// The attribute arguments differ between fields. ID, SiteGrouping and VehicleID pass
        /// (false, true), most others pass (false, false), and CylinderType passes none.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = $"ID|(int)|{cylindertable}|ID";
        [GarroraCanFilter(false, false)]
        public const string Description = $"Description|(string)|{cylindertable}|Description";
        [GarroraCanFilter(false, false)]
        public const string SerialNumber = $"Serial Number|(string)|{cylindertable}|SerialNumber";

        /// <summary>
        /// These two fields carry a fifth token after the column: FGAS_REFRIGERANT_DROPDOWN and
        /// SUPPLIER_SELECT_BUTTON.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string RefrigerantID = $"Refrigerant|(int)|{cylindertable}|RefrigerantID|FGAS_REFRIGERANT_DROPDOWN";
        [GarroraCanFilter(false, false)]
        public const string SupplierID = $"Supplier|(int)|{cylindertable}|SupplierID|SUPPLIER_SELECT_BUTTON";

        [GarroraCanFilter(false, false)]
        public const string Tare = $"Tare|(decimal)|{cylindertable}|Tare";
        [GarroraCanFilter(false, false)]
        public const string InitialCharge = $"Initial Charge|(decimal)|{cylindertable}|InitialCharge";

        /// <summary>
        /// The label says Purchase Date, but the column is SupplyDate. Label and column are
        /// separate parts of the string, so each can change without the other.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string PurchaseDate = $"Purchase Date|(datetime)|{cylindertable}|SupplyDate";

        /// <summary>
        /// The column here is SiteGroupingID, not SiteGrouping as the label suggests.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string SiteGrouping = $"Site Grouping|(int)|{cylindertable}|SiteGroupingID";

        [GarroraCanFilter(false, true)]
        public const string VehicleID = $"Vehicle ID|(int)|{cylindertable}|VehicleID";

        [GarroraCanFilter(false, false)]
        public const string RentalStartDate = $"Rental Start Date|(datetime)|{cylindertable}|RentalStartDate";
        [GarroraCanFilter(false, false)]
        public const string RentalEndDate = $"Rental End Date|(datetime)|{cylindertable}|RentalEndDate";

        /// <summary>
        /// This constant has no GarroraCanFilter attribute, so it is not offered as a filterable
        /// field, but it can still be referenced by name.
        /// </summary>
        public const string ConsignementNote = $"Consignment ID|(int)|{cylindertable}|ConsignmentNoteID";

        [GarroraCanFilter]
        public const string CylinderType = $"Cylinder Type|(string)|{cylindertable}|CylinderType|CYLINDER_TYPE_DROPDOWN";
    }

    public class CylinderSearch : TSearch
    {
        /// <summary>
        /// Returns a new empty list on each call, so no table is named here.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() {
            };
        }

        protected override string GetPrimaryTableName() // This is the main table used in the querying and for building up the TSearchResult
        {
            return TCylinder.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TCylinder);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Groups recurse depth-first, so every single criterion at any depth reaches the leaf
        /// branch with the same two lists.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;
            }
        }
    }
}
