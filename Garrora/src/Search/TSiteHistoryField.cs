/*
 * Defines the searchable fields offered for the site history search as pipe-separated constant
 * strings, each tagged with GarroraCanFilter. Each string has the form label, (type), table,
 * column, with an optional control name after them. The plain fields leave the table empty. The
 * job and contract classification fields name a classification alias instead. The class only
 * declares these constants and an empty constructor.
 */
using System;
using Garrora.Search;
using Garrora;
using Garrora.Data;


namespace Garrora.Search
{
    /// <summary>
    /// Search field identifier for the site history virtual search
    /// </summary>
    public class TSiteHistoryField : TSearchableFieldClass
    {
        /// <summary>
        /// As this is a virtual search and all that that entails, we migt well have SiteGrouping as an integer and SiteGroupingText as a text, but we'll leave it
        /// as is for simple conformity with TSite.
        /// </summary>
        [GarroraCanFilter(false, true)] public const string SiteGrouping = "Site|(int)||SiteGrouping";
        /// <summary>
        /// The empty third segment leaves the table blank, as in the virtual field strings mapped
        /// elsewhere in the search code.
        /// </summary>
        [GarroraCanFilter] public const string JobCompleteDate = "Job Complete Date|(datetime)||JobCompleteDate";
        [GarroraCanFilter] public const string Complete = "Complete|(bool)||Complete|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter] public const string LocationAddress = "Location Address <use existing>|(int)||LocationAddressUseExisting|COMPANY_ADDRESS_SELECT_BUTTON";

        /// <summary>
        /// The new modifier hides the base class's CustomerID and EquipmentID. Code that names
        /// TSiteHistoryField gets these strings, while code that names TSearchableFieldClass gets
        /// the base values.
        /// </summary>
        [GarroraCanFilter] public new const string CustomerID = "Customer|(int)||CustomerID|CUSTOMER_SELECT_BUTTON";
        [GarroraCanFilter] public new const string EquipmentID = "Equipment|(int)||EquipmentID|EQUIPMENT_SELECT_BUTTON";


        [GarroraCanFilter] public const string StartDate = "Start Date|(datetime)||StartDate";
        [GarroraCanFilter] public const string EndDate = "End Date|(datetime)||EndDate";

        /// <summary>
        /// Job fields come as a set of five: the classification ID and one link value per
        /// eClassificationFreeType (Number, Text, DateTime, YesNo). The four link values differ
        /// only in their type segment and column.
        /// </summary>
        [GarroraCanFilter(true)] public const string JobClassificationID = "JobSheet|(int)|_JOB_CLASSIFICATION_Classification|ParentClassifications";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)] public const string JobClassificationLinkValueNumber = "JobSheet|(decimal)|_JOB_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)] public const string JobClassificationLinkValueText = "JobSheet|(string)|_JOB_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)] public const string JobClassificationLinkValueDateTime = "JobSheet|(datetime)|_JOB_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)] public const string JobClassificationLinkValueYesNo = "JobSheet|(bool)|_JOB_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

        /// <summary>
        /// The contract set mirrors the job set, using the _CONTRACT_ aliases in place of _JOB_.
        /// </summary>
        [GarroraCanFilter(true)] public const string ContractClassificationID = "Contract|(int)|_CONTRACT_CLASSIFICATION_Classification|ParentClassifications";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)] public const string ContractClassificationLinkValueNumber = "Contract|(decimal)|_CONTRACT_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)] public const string ContractClassificationLinkValueText = "Contract|(string)|_CONTRACT_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)] public const string ContractClassificationLinkValueDateTime = "Contract|(datetime)|_CONTRACT_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)] public const string ContractClassificationLinkValueYesNo = "Contract|(bool)|_CONTRACT_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";



        /// <summary>
        /// The constructor does nothing itself, and all field data lives in the constants above.
        /// </summary>
        public TSiteHistoryField()
        {

        }




    }



}
