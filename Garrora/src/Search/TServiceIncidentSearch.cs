/*
 * Declares the service incident fields a search may filter on and converts a criteria tree into
 * the joins their tables need. Field constants are pipe-separated strings of label, bracketed type
 * tag, table alias, column and an optional fifth token such as CUSTOMER_SELECT_BUTTON, with the
 * alias constants spliced in so the ON clauses can reuse them. No join is forced. GetJoins
 * recurses through groups and matches classification fields by substrings of the field string, and
 * equipment or company fields by nested class, adding a link table, a classification table, the
 * equipment link or an outer join to Company. Results from the TSearch base's _GetList are cast to
 * TServiceIncident.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
    public class TServiceIncidentField : TSearchableFieldClass
    {
        public const string serviceIncidentTable = "ServiceIncident";
        public const string companyTable = "_COMPANY_Company";
        /// <summary>
        /// Private, but the nested Equipment class can read it because nested types may use the
        /// enclosing type's private members. GetJoins writes this alias out literally instead of
        /// using the constant, so the two must be kept in step.
        /// </summary>
        private const string serviceIncidentEquipmentTable = "_SERVICEINCIDENTEQUIPMENT_EquipmentLink";
        /// <summary>
        /// GetJoins routes a criterion by looking for _SERVICEINCIDENT_ together with
        /// _CLASSIFICATION_Classification or _CLASSIFICATIONLINK_ClassificationLink, substrings
        /// that come from these two aliases, so renaming either changes which branch a criterion
        /// takes.
        /// </summary>
        public const string serviceIncidentClassificationTable = "_SERVICEINCIDENT_CLASSIFICATION_Classification";
        public const string serviceIncidentClassificationLinkTable = "_SERVICEINCIDENT_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// Used only by Company.Name, in the column segment of its field string.
        /// </summary>
        public const string VIRTUAL_SERVICEINCIDENT_CUSTOMER_NAME = "***VIRTUAL_SERVICEINCIDENT_CUSTOMER_NAME";

        // TServiceIncident fields
        [GarroraCanFilter]
        public const string ID = "ID|(int)|" + serviceIncidentTable + "|ID";
        [GarroraCanFilter]
        public const string IncidentNumber = "Incident No|(int)|" + serviceIncidentTable + "|IncidentNumber";
        [GarroraCanFilter]
        public const string CompanyID = "Customer|(int)|" + serviceIncidentTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string AddressGrouping = "Site|(int)|" + serviceIncidentTable + "|AddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string LeadEngineerID = "Lead Engineer|(int)|" + serviceIncidentTable + "|LeadEngineerID|ENGINEER_DROPDOWN";

        /// <summary>
        /// Title is tagged (string) here, like CustReference, a similar text column.
        /// </summary>
        [GarroraCanFilter]
        public const string Title = "Title|(string)|" + serviceIncidentTable + "|Title";
        [GarroraCanFilter]
        public const string CustReference = "Cust Ref|(string)|" + serviceIncidentTable + "|CustReference";
        [GarroraCanFilter]
        public const string CallDate = "Call Date|(datetime)|" + serviceIncidentTable + "|CallDate";
        [GarroraCanFilter]
        public const string VisitDate = "Visit Date|(datetime)|" + serviceIncidentTable + "|VisitDate";
        [GarroraCanFilter]
        public const string DateAdded = "Date Added|(datetime)|" + serviceIncidentTable + "|DateAdded";

        [GarroraCanFilter]
        public const string Complete = "Complete|(bool)|" + serviceIncidentTable + "|Complete|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter]
        public const string CompleteDate = "Complete Date|(datetime)|" + serviceIncidentTable + "|CompleteDate";

        [GarroraCanFilter]
        public const string CategoryClassificationID = "Category|(int)|" + serviceIncidentTable + "|CategoryClassificationID|JOBSHEET_CATEGORY_DROPDOWN";
        [GarroraCanFilter]
        public const string FaultTypeClassificationID = "Fault|(int)|" + serviceIncidentTable + "|FaultTypeClassificationID|JOBSHEET_FAULTCODE_DROPDOWN";
        [GarroraCanFilter]
        public const string StatusClassificationID = "Status|(int)|" + serviceIncidentTable + "|StatusClassificationID|SERVICE_INCIDENT_STATUS_DROPDOWN";
        [GarroraCanFilter]
        public const string PriorityClassificationID = "Priority|(int)|" + serviceIncidentTable + "|PriorityClassificationID|SERVICE_INCIDENT_PRIORITY_DROPDOWN";


        // TClassification fields
        [GarroraCanFilter(true)]
        public const string ClassificationID = serviceIncidentTable + "|(int)|" + serviceIncidentClassificationTable + "|ParentClassifications";

        // TClassificationLink fields - all types
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = serviceIncidentTable + "|(decimal)|" + serviceIncidentClassificationLinkTable + "|UserValueNumber";
        /// <summary>
        /// The classification fields use serviceIncidentTable as their label segment. For example,
        /// ClassificationLinkValueText expands to
        /// ServiceIncident|(string)|_SERVICEINCIDENT_CLASSIFICATIONLINK_ClassificationLink|UserValueText,
        /// which contains both substrings that send it to the link-table branch of GetJoins.
        /// </summary>
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = serviceIncidentTable + "|(string)|" + serviceIncidentClassificationLinkTable + "|UserValueText";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = serviceIncidentTable + "|(datetime)|" + serviceIncidentClassificationLinkTable + "|UserValueDateTime";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = serviceIncidentTable + "|(bool)|" + serviceIncidentClassificationLinkTable + "|UserValueYesNo";

        // Sub classes
        public class Equipment
        {
            // TServiceIncidentEquipmentLink fields
            [GarroraCanFilter(false, false)]
            public const string EquipmentID = "Equipment|(string)|" + serviceIncidentEquipmentTable + "|EquipmentID|EQUIPMENT_SELECT_BUTTON";
        }

        /// <summary>
        /// Every Company field names the _COMPANY_Company alias and is recognised in GetJoins by
        /// this containing class, not by its string content. Name carries
        /// VIRTUAL_SERVICEINCIDENT_CUSTOMER_NAME in its column segment, while the fields passing
        /// (false, true) name Company columns directly.
        /// </summary>
        public class Company
        {
            [GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|" + companyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";

            [GarroraCanFilter]
            public const string Name = "Customer Name|(string)|" + companyTable + "|" + VIRTUAL_SERVICEINCIDENT_CUSTOMER_NAME;

            [GarroraCanFilter(false, true)]
            public const string CompanyName = "Company Name|(string)|" + companyTable + "|CompanyName";

            [GarroraCanFilter(false, true)]
            public const string Salutation = "Company Salutation|(string)|" + companyTable + "|Salutation";

            [GarroraCanFilter(false, true)]
            public const string FirstName = "Company First Name|(string)|" + companyTable + "|FirstName";

            [GarroraCanFilter(false, true)]
            public const string Surname = "Company Surname|(string)|" + companyTable + "|Surname";

            [GarroraCanFilter(false, true)]
            public const string RecordType = "RecordType|(bool)|" + companyTable + "|RecordType";
        }
    }

    public class TServiceIncidentSearch : TSearch
    {
        /// <summary>
        /// Wraps a single criterion in an AND group so both overloads share one query path.
        /// </summary>
        public List<TServiceIncident> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup sg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            sg.Items.Add(searchCriteriaItem);
            return GetList(sg);
        }

        public List<TServiceIncident> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Each element is cast explicitly to TServiceIncident, keeping the order of the list
            // from _GetList; an element of any other type throws InvalidCastException.
            System.Collections.Generic.List<TBase> temp = _GetList(searchCriteriaGroup);
            List<TServiceIncident> result = new List<TServiceIncident>();
            foreach (TSuperBase tb in temp)
            {
                result.Add((TServiceIncident)tb);
            }
            return result;
        }

        /// <summary>
        /// Company is absent here, unlike the credit item search's list.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {           
            return new List<string>() 
            { 
                    "Address",
                    "Contact"
            };
        }

        protected override string GetPrimaryTableName()
        {
            return TServiceIncident.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TServiceIncident);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Left empty: tables beyond ServiceIncident are joined only through GetJoins, as
        /// individual criteria require them.
        /// </summary>
        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
        }

        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Recurses through nested groups with the shared lists, so every criterion at any
            // depth adds its joins; the group's AND/OR operator plays no part in which joins are
            // added.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                // Tested before the classification branch. Equipment fields never reach either
                // branch, because in _SERVICEINCIDENTEQUIPMENT_ the text _SERVICEINCIDENT is
                // followed by E, not an underscore, so they fall through to the class test.
                if (criteriaItem.Field.Contains("_SERVICEINCIDENT_")
                    && (criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                    )
                {
                    if (AddJoinItem(joinTables, "_SERVICEINCIDENT_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        // Link rows carry ForeignTable and ForeignID, so both conditions are
                        // needed: matching on ForeignID alone would also pick up links whose
                        // ForeignID equals the incident ID but whose ForeignTable names another
                        // table.
                        AddOnClauses(joinOnClauses, new string[] {
                                "[" + TServiceIncidentField.serviceIncidentClassificationLinkTable + "].[ForeignTable]='" + TServiceIncidentField.serviceIncidentTable + "'",
                                "[" + TServiceIncidentField.serviceIncidentClassificationLinkTable + "].[ForeignID]=[" + TServiceIncidentField.serviceIncidentTable + "].[ID]"
                                });
                    }
                }

                else if (criteriaItem.Field.Contains("_SERVICEINCIDENT_")
                    && (criteriaItem.Field.Contains("_CLASSIFICATION_Classification")))
                {
                    // ClassificationID filters join a link table under
                    // _SERVICEINCIDENT_CLASSIFICATION_ClassificationLink, an alias separate from
                    // the value-filter alias, then Classification on its ClassificationID. A query
                    // with both kinds of criteria joins the link table twice independently, and
                    // Classification is added only when the link call returns true.
                    if (AddJoinItem(joinTables, "_SERVICEINCIDENT_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                                "[_SERVICEINCIDENT_CLASSIFICATION_ClassificationLink].[ForeignTable]='" + TServiceIncidentField.serviceIncidentTable + "'",
                                "[_SERVICEINCIDENT_CLASSIFICATION_ClassificationLink].[ForeignID]=[" + TServiceIncidentField.serviceIncidentTable + "].[ID]"
                                });

                        AddJoinItem(joinTables, "_SERVICEINCIDENT_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, new string[]{
                                "[" + TServiceIncidentField.serviceIncidentClassificationTable + "].[ID]=[_SERVICEINCIDENT_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                                });
                    }
                }

                else if (IsFieldInClass(typeof(TServiceIncidentField.Equipment), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_SERVICEINCIDENTEQUIPMENT_", "EquipmentLink", true))
                    {
                        // Both conditions are written as one string joined by AND, not as two
                        // separate entries.
                        AddOnClauses(joinOnClauses, new string[]{
                                "[_SERVICEINCIDENTEQUIPMENT_EquipmentLink].[ForeignID]=[" + TServiceIncidentField.serviceIncidentTable + "].[ID] AND [_SERVICEINCIDENTEQUIPMENT_EquipmentLink].[ForeignTable]='[" + TServiceIncidentField.serviceIncidentTable + "]'"
                                });
                    }
                }
                else if (IsFieldInClass(typeof(TServiceIncidentField.Company), criteriaItem.Field))
                {
                    // All Company fields share this single alias, so criteria on several Company
                    // fields request the same join, and the ON clause is appended only when the
                    // call returns true.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", "Company", true, false))
                    /* Joining to company table with OUTERJOIN - since ServiceIncident.CompanyID is nullable.
                     * If the join was to be made with INNERJOIN, we would need to filter the items on ServiceIncident.CompanyID being not null else sql would throw an error. (AddINNERJoinItem) 
                     */

                    {
                        AddOnClauses(joinOnClauses, new string[]{
                            "[" + TServiceIncidentField.companyTable + "].[ID]=[" + TServiceIncidentField.serviceIncidentTable + "].[CompanyID]"
                            });
                    }
                }
            }
        }
    }
}
