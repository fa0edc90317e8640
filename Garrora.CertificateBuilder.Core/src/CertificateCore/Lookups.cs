using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    /// <summary>
    /// One value a lookup found: the certificate property it goes to and the mapping that gave it.
    /// </summary>
    public class LookupValue
    {
        public string PropertyName { get; set; }
        public object Value { get; set; }
        public DbPropertyToCertPropertyMapper Map { get; set; }
    }

    /// <summary>
    /// A certificate property a lookup step takes as input.
    /// </summary>
    public class LookupParam
    {
        public string PropertyName { get; set; }
    }

    /// <summary>
    /// A column of a lookup's result grid.
    /// </summary>
    public class DbGridViewProperty
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>
    /// Links a table row to a database record: RowKeyTable names the record's table.
    /// </summary>
    public class TableRowObjectLinker
    {
        public string RowKeyTable { get; set; }
    }

    /// <summary>
    /// A user default of the certificate reminders (one of the reminder settings' rows).
    /// </summary>
    public class CertificateReminderSetting : CertificateSettingBase
    {
        public override Garrora.Data.TAuxiliaryData.eAuxiliaryDataType SettingsType => Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.CertReminderSettings;
        public int ReminderSettingVersion { get; set; }
        /// <summary>
        /// The extra editor the setting needs (CREATEREMINDER, REMINDERDATE...).
        /// </summary>
        public string AdditionalControlType { get; set; }
        public string SecondaryValue { get; set; }
    }
}
