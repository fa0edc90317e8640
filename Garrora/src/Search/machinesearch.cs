/*
 * Defines the filterable fields of qualification items and a search over TQualificationItem
 * records; the Type label says an item belongs to an engineer or a supplier. Fields on the item
 * table need no join. Fields in the nested Qualification and Contact classes make GetJoins add one
 * join each, chosen with IsFieldInClass. Several fields put ***VIRTUAL_ names in the column slot.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TQualificationItemField : TSearchableFieldClass
    {
        /// <summary>
        /// The aliased tables follow the prefix-plus-table pattern that GetJoins passes to
        /// AddJoinItem; for example _CONTACT_ and Contact give _CONTACT_Contact.
        /// </summary>
        public const string qualificationItemTable = "QualificationItem";
        public const string qualificationTable = "_QUALIFICATION_Qualification";
        public const string contactTable = "_CONTACT_Contact";

        // Virtual Field
        public const string VIRTUAL_QUALIFICATION_CONTACTID = "***VIRTUAL_QUALIFICATION_CONTACTID";
        public const string VIRTUAL_QUALIFICATION_NOLONGEREMPLOYED = "***VIRTUAL_QUALIFICATION_NOLONGEREMPLOYED";
        public const string VIRTUAL_QUALIFICATION_COMPANYID = "***VIRTUAL_QUALIFICATION_COMPANYID";
        public const string VIRTUAL_QUALIFICATIONITEM_EXPIRED = "***VIRTUAL_QUALIFICATIONITEM_EXPIRED";

        [GarroraCanFilter(false, true)]
        public const string ForeignID = $"ForeignID|(int)|{qualificationItemTable}|ForeignID";
        /// <summary>
        /// ForeignTable is labelled as the Engineer/Supplier type. ForeignID is the holder's ID,
        /// which the Contact join matches.
        /// </summary>
        [GarroraCanFilter]
        public const string ForeignTable = $"Type (Engineer/Supplier)|(string)|{qualificationItemTable}|ForeignTable|QUALIFICATION_ITEM_TYPE_DROPDOWN";
        /// <summary>
        /// The engineer and supplier filters share the item table but use separate virtual columns,
        /// and each has its own fifth token.
        /// </summary>
        [GarroraCanFilter]
        public const string ContactID = $"Qualified Engineer|(int)|{qualificationItemTable}|{VIRTUAL_QUALIFICATION_CONTACTID}|STAFF_MEMBERS_DROPDOWN";
        [GarroraCanFilter]
        public const string CompanyID = $"Qualified Supplier|(int)|{qualificationItemTable}|{VIRTUAL_QUALIFICATION_COMPANYID}|SUPPLIER_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string QualificationID = $"Qualification|(int)|{qualificationItemTable}|QualificationID|QUALIFICATION_DROPDOWN";
        [GarroraCanFilter]
        public const string TrainingCompanyID = $"Training Provider|(int)|{qualificationItemTable}|TrainingCompanyID|SUPPLIER_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string ValidFrom = $"Valid From|(datetime)|{qualificationItemTable}|ValidFrom";
        [GarroraCanFilter]
        public const string ValidTo = $"Valid To|(datetime)|{qualificationItemTable}|ValidTo";
        [GarroraCanFilter]
        public const string TrainingFrom = $"Training From|(datetime)|{qualificationItemTable}|TrainingFrom";
        [GarroraCanFilter]
        public const string TrainingTo = $"Training To|(datetime)|{qualificationItemTable}|TrainingTo";

        [GarroraCanFilter]
        public const string Expired = $"Expired|(bool)|{qualificationItemTable}|{VIRTUAL_QUALIFICATIONITEM_EXPIRED}|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// Qualification fields read the _QUALIFICATION_Qualification table, which is joined on the
        /// item's QualificationID.
        /// </summary>
        public class Qualification
        {
            [GarroraCanFilter]
            public const string Title = $"Qualification Description/Title|(string)|{qualificationTable}|Title";
            [GarroraCanFilter]
            public const string RegulationID = $"Regulation|(int)|{qualificationTable}|RegulationID|QUALIFICATION_REGULATION_DROPDOWN";
        }

        /// <summary>
        /// Contact fields read _CONTACT_Contact, joined by matching Contact.ID to the item's
        /// ForeignID.
        /// </summary>
        public class Contact
        {
            /// <summary>
            /// Two entries cover no-longer-employed. This one has a virtual column, a Yes/No token
            /// and the default attribute; the one below uses the real NoLongerEmployed column and
            /// is marked (false, true).
            /// </summary>
            [GarroraCanFilter]
            public const string VirtualNoLongerEmployed = $"Contact No Longer Employed|(bool)|{contactTable}|{VIRTUAL_QUALIFICATION_NOLONGEREMPLOYED}|BOOLEAN_YESNO_DROPDOWN";


            [GarroraCanFilter(false, true)]
            public const string NoLongerEmployed = $"No Longer Employed|(bool)|{contactTable}|NoLongerEmployed";
        }
    }

    public class TQualificationItemSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() {
            };
        }

        protected override string GetPrimaryTableName() // This is the main table used in the querying and for building up the TSearchResult
        {
            return TQualificationItem.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TQualificationItem);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Each leaf adds at most one join, chosen by which nested field class holds its Field.
        /// Fields on the item table add none.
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

                if (IsFieldInClass(typeof(TQualificationItemField.Qualification), criteriaItem.Field))
                {
                    // This overload takes the prefix, two table arguments and two flags. Its ON
                    // clause is added only when it returns true.
                    if (AddJoinItem(joinTables, "_QUALIFICATION_", "Qualification", "Qualification", true, false))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_Qualification_Qualification].[ID]=[{TQualificationItemField.qualificationItemTable}].[QualificationID]" });

                        return;
                    }
                }
                else if (IsFieldInClass(typeof(TQualificationItemField.Contact), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_CONTACT_", "Contact", true))
                    {
                        // This is the last branch, so no return follows. The contact row is found
                        // from the item's ForeignID.
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[{TQualificationItemField.contactTable}].[ID]=[{TQualificationItemField.qualificationItemTable}].[ForeignID]" });
                    }
                }
            }
        }
    }
}
