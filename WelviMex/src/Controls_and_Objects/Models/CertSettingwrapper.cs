using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using NorvaRo.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The stored settings of one certificate type (by SchemaGUID) on the certificate settings
    /// page: the user settings the template defines (ClientUserSettings JSON) and the reminder
    /// setup, each kept in its own auxiliary data record.
    /// </summary>
    public class CertSettingwrapper : IDisposable
    {
        /// <summary>
        /// Marks a reminder record whose Data holds a ReminderSetup as it is, rather than the
        /// first stored form (CertificateReminderSettings).
        /// </summary>
        public const string REMINDER_OBJECT = "REMINDER_OBJECT";

        public delegate void HasDataChangedHandler();

        /// <summary>
        /// Called whenever a setting or the reminder setup of this type is edited.
        /// </summary>
        public HasDataChangedHandler OnDataChanged { get; set; }

        public string SchemaGUID { get; private set; }

        public List<CertificateSettingBase> CertificateAuxSettings { get; private set; } = new List<CertificateSettingBase>();

        public ReminderSetup CertificateReminderSetup { get; set; }

        private TAuxiliaryData userSettingsRecord;
        private TAuxiliaryData reminderRecord;

        public CertSettingwrapper(string schemaGUID)
        {
            SchemaGUID = schemaGUID;
        }

        /// <summary>
        /// Reads one stored record of this type: user settings or reminder setup, by its DataType.
        /// </summary>
        public void Deserialize(TAuxiliaryData aux)
        {
            if (aux == null)
                return;

            if (aux.DataType == TAuxiliaryData.eAuxiliaryDataType.CertReminderSettings)
            {
                reminderRecord = aux;
                if (string.IsNullOrWhiteSpace(aux.Data) || aux.Data == "null")
                    CertificateReminderSetup = null;
                else if (aux.Data2 == REMINDER_OBJECT)
                    CertificateReminderSetup = JsonConvert.DeserializeObject<ReminderSetup>(aux.Data);
                else
                    CertificateReminderSetup = Convert(JsonConvert.DeserializeObject<CertificateReminderSettings>(aux.Data));
            }
            else
            {
                userSettingsRecord = aux;
                DetachSettings();
                ClientUserSettings settings = null;
                if (!string.IsNullOrWhiteSpace(aux.Data) && aux.Data != "null")
                    settings = JsonConvert.DeserializeObject<ClientUserSettings>(aux.Data);

                CertificateAuxSettings = settings == null
                    ? new List<CertificateSettingBase>()
                    : settings.Settings.OrderBy(o => o.OrderIndex).Cast<CertificateSettingBase>().ToList();
                foreach (var s in CertificateAuxSettings)
                {
                    s.PropertyChanged += S_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any edit of a setting or of the reminder setup marks the page changed.
        /// </summary>
        public void S_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnDataChanged?.Invoke();
        }

        /// <summary>
        /// Gives this type a copy of another type's reminder setup.
        /// </summary>
        public void ApplyReminderSettings(ReminderSetup setup)
        {
            if (setup == null)
                return;

            CertificateReminderSetup = JsonConvert.DeserializeObject<ReminderSetup>(JsonConvert.SerializeObject(setup));
            OnDataChanged?.Invoke();
        }

        /// <summary>
        /// Writes the user settings and the reminder setup back to their records, making a record
        /// the first time a type gets one.
        /// </summary>
        public void Save()
        {
            if (userSettingsRecord != null || CertificateAuxSettings.Count > 0)
            {
                if (userSettingsRecord == null)
                    userSettingsRecord = NewRecord(TAuxiliaryData.eAuxiliaryDataType.CertUserSetting);

                var settings = new ClientUserSettings { Settings = CertificateAuxSettings.OfType<CertificateUserSetting>().ToList() };
                userSettingsRecord.Data = JsonConvert.SerializeObject(settings);
                userSettingsRecord.Update();
            }

            if (CertificateReminderSetup != null)
            {
                if (reminderRecord == null)
                    reminderRecord = NewRecord(TAuxiliaryData.eAuxiliaryDataType.CertReminderSettings);

                reminderRecord.Data = JsonConvert.SerializeObject(CertificateReminderSetup);
                reminderRecord.Data2 = REMINDER_OBJECT;
                reminderRecord.Update();
            }
        }

        /// <summary>
        /// Drops the edits: the settings are read again from the stored records.
        /// </summary>
        public void Cancel()
        {
            if (userSettingsRecord != null)
                Deserialize(TAuxiliaryData.Get(userSettingsRecord.DataType, SchemaGUID));
            else
                CertificateAuxSettings = new List<CertificateSettingBase>();

            if (reminderRecord != null)
                Deserialize(TAuxiliaryData.Get(reminderRecord.DataType, SchemaGUID));
            else
                CertificateReminderSetup = null;
        }

        private TAuxiliaryData NewRecord(TAuxiliaryData.eAuxiliaryDataType type)
        {
            var record = new TAuxiliaryData
            {
                DataType = type,
                SchemaGuid = SchemaGUID
            };
            record.Add();
            return record;
        }

        /// <summary>
        /// Turns the reminder settings' rows (first stored form) into a reminder setup, each row
        /// found by its ReminderSettingsWrapper GUID; a row that is missing keeps the default.
        /// </summary>
        public static ReminderSetup Convert(CertificateReminderSettings settings)
        {
            if (settings == null || settings.Settings == null)
                return null;

            var setup = new ReminderSetup();
            foreach (var row in settings.Settings)
            {
                switch (row.GUID)
                {
                    case ReminderSettingsWrapper.AutoCreateReminderGUID:
                        setup.ReminderCompleteType = ParseEnum(row.DefaultValue, eCreateReminderOnComplete.Off);
                        break;
                    case ReminderSettingsWrapper.DefaultTitleGUID:
                        setup.Title = row.DefaultValue;
                        break;
                    case ReminderSettingsWrapper.DefaultReminderDateGUID:
                        setup.DueDate = ParseEnum(row.DefaultValue, eReminderDatePeriod.Days);
                        if (int.TryParse(row.SecondaryValue, out int period))
                            setup.DueDateReminderPeriod = period;
                        break;
                    case ReminderSettingsWrapper.DefaultRemindMeXDaysGUID:
                        if (int.TryParse(row.DefaultValue, out int days))
                            setup.RemindPeriod = days;
                        break;
                    case ReminderSettingsWrapper.DefaultReminderTypeGUID:
                        setup.RenewalType = ParseEnum(row.DefaultValue, Garrora.eCertificateReminderType.CertificateRenewal);
                        break;
                    default:
                        if (row.AdditionalControlType == "USER_SELECTOR" && !string.IsNullOrWhiteSpace(row.DefaultValue))
                        {
                            var users = new List<int>();
                            foreach (var id in row.DefaultValue.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (int.TryParse(id.Trim(), out int userID))
                                    users.Add(userID);
                            }
                            setup.DefaultUsers = users;
                        }
                        break;
                }
            }

            return setup;
        }

        /// <summary>
        /// Reads an enum member by its name or by its Description attribute.
        /// </summary>
        private static T ParseEnum<T>(string value, T fallback) where T : struct
        {
            if (string.IsNullOrWhiteSpace(value))
                return fallback;
            if (Enum.TryParse(value, true, out T result))
                return result;

            foreach (T item in Enum.GetValues(typeof(T)))
            {
                var field = typeof(T).GetField(item.ToString());
                var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null && string.Equals(description.Description, value, StringComparison.OrdinalIgnoreCase))
                    return item;
            }

            return fallback;
        }

        private void DetachSettings()
        {
            foreach (var s in CertificateAuxSettings)
            {
                s.PropertyChanged -= S_PropertyChanged;
            }
        }

        public void Dispose()
        {
            DetachSettings();
            OnDataChanged = null;
        }
    }
}
