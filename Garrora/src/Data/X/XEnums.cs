/*
 * Defines enums for read scope, join type, precached setting keys and property context. Two
 * attributes tie enum members to string keys: ReadOptionTableMatch on a read option and
 * PrecachedVariableTypeMatch on each precached type. Code that reads those attributes can then map
 * a member to its stored name.
 */
using System;
namespace Garrora.Data.X
{
    public enum eXReadOption
    {
        Active,
        ActiveAndArchived,
        /// <summary>
        /// Because this member is marked Obsolete, the compiler warns at every use; its match
        /// attribute gives the key UNKNOWN.
        /// </summary>
        [ReadOptionTableMatch("UNKNOWN")]
        [Obsolete("DO NOT USE THIS EVER - WOEFULLY INEFFICIENT")]
        NONE_UseWithCare,
        Queued
    }

    public enum eXJoinType
    {
        LEFT,
        INNER
    }

    public enum eXPrecachedSpecialType
    {
        /// <summary>
        /// NONE carries the UNKNOWN key, the same key given to NONE_UseWithCare in eXReadOption.
        /// </summary>
        [PrecachedVariableTypeMatch("UNKNOWN")]
        NONE,

        [PrecachedVariableTypeMatch("Settings_DEFAULT_DEFAULTCURRENCY")]
        DefaultCurrency,

        [PrecachedVariableTypeMatch("Settings_WORKING_HOURS_DEFAULT_START_TIME")]
        Settings_WorkHours_DefaultStartTime,

        [PrecachedVariableTypeMatch("Settings_WORKING_HOURS_DEFAULT_END_TIME")]
        Settings_WorkHours_DefaultEndTime,

        [PrecachedVariableTypeMatch("Settings_USETIMESTAMPONNOTESANDDESCRIPTION")]
        UseTimestampOnNotesAndDescription,

        [PrecachedVariableTypeMatch("Settings_F_Gas_Refrigants")]
        FGasRefrigerants,

        [PrecachedVariableTypeMatch("DATABASETYPE")]
        DatabaseType,

        [PrecachedVariableTypeMatch("USE_INCIDENTENQUIRYVALUATIONMETHOD")]
        IncidentEnquiryValuatonMethod,

        [PrecachedVariableTypeMatch("ACCOUNTS_ACCOUNTSPROVIDER")]
        AccountsProvider,

        [PrecachedVariableTypeMatch("SETTINGS_X_ALWAYSADDJOBLABOURTOCOST")]
        AlwaysAddJobLabourToCost,

        [PrecachedVariableTypeMatch("SETTINGS_XACCT_FINANCIALYEARSTART")]
        FinancialYearStartsMonth,
        
        [PrecachedVariableTypeMatch("SETTINGS_X_CALCULATEJOBITEMCOSTINSTEADOFFASTFIELD")]
        Settings_XJobCalculateJobItemCostInsteadOfFastField
    }

    /// <summary>
    /// With no explicit values, members number from Unknown = 0 in declaration order.
    /// </summary>
    public enum ePropertyContext
    {
        Unknown,
        JobSheet,
        Project,
        Testing
    }


}
