/*
 * Declares the fixed reminder settings for certificates. Each entry names a property and gives it
 * a GUID, a default value, a label, a value type, an extra control kind and an order index. The
 * GUID constants let other code refer to a particular setting directly.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Collections.Generic;

namespace NorvaRo.Support
{
    public class ReminderSettingsWrapper
    {
        public const string AutoCreateReminderGUID = "5429b3ca-fda7-402a-89bb-fd767529eb0b";
        public const string DefaultTitleGUID = "49d10214-d5ce-4067-a017-81e40d1520a8";
        public const string DefaultReminderDateGUID = "8bc58880-c326-4074-8390-b9dd80229f0b";
        public const string DefaultRemindMeXDaysGUID = "2ab89a15-5ae9-45f6-8b7a-41d82f58fad8";
        public const string DefaultReminderTypeGUID = "6f52bc35-a33e-4d73-801a-db5d309462ea";
        /// <summary>
        /// Written into ReminderSettingVersion of every entry except DefaultUserIDs, which sets
        /// none and has its GUID inline rather than as a constant.
        /// </summary>
        public const int ReminderVersionNumber = 2;


        /// <summary>
        /// Static and mutable, so all callers share one list and see any change to it or its
        /// entries. The order indices run 1, 1, 2, 3, 4, 5, so the first two entries tie. The due
        /// date default pairs DefaultValue Days with SecondaryValue "365", and the period defaults
        /// to "30".
        /// </summary>
        public static List<CertificateReminderSetting> ReminderSettings = new List<CertificateReminderSetting>()
        {
            new CertificateReminderSetting() { Property = "AutoCreateReminder", GUID = AutoCreateReminderGUID, DefaultValue = "Off", Description = "Reminder",ValueType = "LIST",
                AdditionalControlType = "CREATEREMINDER", ReminderSettingVersion = ReminderVersionNumber, OrderIndex = 1
            },
            new CertificateReminderSetting() { Property = "DefaultTitle", GUID = DefaultTitleGUID, DefaultValue = "Certificate Reminder",Description = "Title",ValueType = "STRING", ReminderSettingVersion = ReminderVersionNumber, OrderIndex = 1 },
            new CertificateReminderSetting() { Property = "DefaultReminderDate", GUID = DefaultReminderDateGUID, DefaultValue = eReminderDatePeriod.Days.ToString(),Description = "Due Date",ValueType = "LIST", SecondaryValue= "365",
                AdditionalControlType = "REMINDERDATE", ReminderSettingVersion = ReminderVersionNumber, OrderIndex = 2
            },
            new CertificateReminderSetting() { Property = "DefaultRemindMeXDays", GUID = DefaultRemindMeXDaysGUID, DefaultValue = "30",Description = "Period",ValueType = "INTEGER",
                AdditionalControlType = "REMINDERPERIOD", ReminderSettingVersion = ReminderVersionNumber, OrderIndex = 3
            },
            new CertificateReminderSetting() { Property = "DefaultReminderType", GUID = DefaultReminderTypeGUID, DefaultValue = Garrora.eCertificateReminderType.CertificateRenewal.ToString(),Description = "Type",ValueType = "LIST",
                AdditionalControlType = "REMINDERTYPE", ReminderSettingVersion = ReminderVersionNumber , OrderIndex = 4
            },
            new CertificateReminderSetting() { Property = "DefaultUserIDs", GUID = "be4e870e-21a0-4938-89bb-edebf88792bf", DefaultValue = "",Description = "Users To Assign",ValueType = "STRING",
                AdditionalControlType = "USER_SELECTOR", OrderIndex = 5
            }
        };
    }
}
