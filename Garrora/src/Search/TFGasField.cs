/*
 * Declares the searchable fields for FGas records as pipe-delimited constant strings, each marked
 * with GarroraCanFilter. Each string gives a label, a type tag, a table alias, a column and
 * sometimes a control key. The table aliases match the join aliases built by TFGasSearch. Nested
 * classes mark fields that TFGasSearch.GetJoins resolves through the job or the job's location
 * address.
 */
using System;

namespace Garrora.Search
{
    public class TFGasField
    {
        #region Tables

        /// <summary>
        /// These are public, unlike in TCreditField. The prefixed aliases must match the strings
        /// that TFGasSearch passes to its join calls, such as _JOBADDRESS_ + Address.
        /// </summary>
        public const string FGasTable = "FGas";

        public const string JobTable = "_JOB_Job";

        public const string JobAddress_JobTable = "_JOBADDRESS_Job";

        public const string JobAddress_AddressTable = "_JOBADDRESS_Address";

        public const string FGasClassificationTable = "_FGAS_CLASSIFICATION_Classification";

        public const string FGasClassificationLinkTable = "_FGAS_CLASSIFICATIONLINK_ClassificationLink";
        #endregion


        /// <summary>
        /// Uses the attribute without arguments, unlike the classification fields below, which set
        /// canDisplay false and isClassificationField true.
        /// </summary>
        [GarroraCanFilter]
        public const string TransferNoteRef = "Transfer Note Reference|(string)|" + FGasTable + "|TransferNoteRef";

        [GarroraCanFilter]
        public const string RefrigerantAdded = "Refrigerant Added|(decimal)|" + FGasTable + "|RefrigerantAdded";

        [GarroraCanFilter]
        public const string RefrigerantRemoved = "Refrigerant Removed|(decimal)|" + FGasTable + "|RefrigerantRemoved";

        [GarroraCanFilter]
        public const string LeakageAmount = "Leakage Amount|(decimal)|" + FGasTable + "|LeakageAmount";

        /// <summary>
        /// The int IDs here are picked through the named dropdown or select-button control, not
        /// typed in.
        /// </summary>
        [GarroraCanFilter]
        public const string ActionTypeClassificationID = "Action Type|(int)|" + FGasTable + "|ActionTypeClassificationID|FGAS_ACTION_TYPE_DROPDOWN";

        [GarroraCanFilter]
        public const string Engineer = "Engineer|(int)|" + FGasTable + "|EngineerID|ENGINEER_DROPDOWN";

        [GarroraCanFilter]
        public const string Equipment = "Equipment|(int)|" + FGasTable + "|EquipID|EQUIPMENT_SELECT_BUTTON";

        [GarroraCanFilter]
        public const string Job = "Job|(int)|" + FGasTable + "|JobID|JOB_SELECT_BUTTON";

        [GarroraCanFilter]
        public const string Disposal = "Disposal|(bool)|" + FGasTable + "|Disposal|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter]
        public const string FirstTimeInstallation = "First Time Installation|(bool)|" + FGasTable + "|FirstTimeInstallation|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter]
        public const string LogDate = "Log Date|(datetime)|" + FGasTable + "|Date|";

        /// <summary>
        /// The FGas classification constants follow the credit pattern. GetJoins routes them by the
        /// "_FGAS_" text and the link or classification suffix, adding one or two joins.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true)]
        public const string ClassificationID = "FGas|(int)|" + FGasClassificationTable + "|ParentClassifications";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "FGas|(decimal)|" + FGasClassificationLinkTable + "|UserValueNumber";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "FGas|(string)|" + FGasClassificationLinkTable + "|UserValueText";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "FGas|(datetime)|" + FGasClassificationLinkTable + "|UserValueDateTime";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "FGas|(bool)|" + FGasClassificationLinkTable + "|UserValueYesNo";


        #region JobSheet
        /// <summary>
        /// Complete reads _JOB_Job, the alias that TFGasSearch also adds as a forced inner join on
        /// FGas.JobID.
        /// </summary>
        public class JobSheet
        {
            [GarroraCanFilter]
            public const string Complete = "Job Complete|(bool)|" + JobTable + "|Complete|BOOLEAN_YESNO_DROPDOWN";
        }
        #endregion

        #region Job Location Address
        /// <summary>
        /// Grouping reads _JOBADDRESS_Address. That alias is reached through a separate
        /// _JOBADDRESS_Job join and then the job's LocationAddressID.
        /// </summary>
        public class JobLocationAddress
        {
            [GarroraCanFilter]
            public const string Grouping = "Site|(int)|" + JobAddress_AddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
        }
        #endregion

    }
}
