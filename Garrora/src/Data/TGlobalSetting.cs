using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Core;
using System.Runtime.Serialization;
using System.Reflection;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Summary description for TGlobalSetting
    /// </summary>
    [DataContract]
    public class TGlobalSetting : TBase, IChksum, IIsSyncable
    {
        public static void InsertDefaults()
        {
            // The owner company ID is reset only outside device mode.
            if (!IsDeviceMode())
            {
                // some sneaky magic sets this as well as putting the setting in the database.
                TOwnerCompany.SetID(0);
            }

            // Every default is written without locking, so running the defaults never waits on a
            // lock held elsewhere.
            Write(@"POSTMANLOCK", "LOCK", "LOCK", eGlobalSettingLockAndNotificationMode.DONTLock);

            // contact telephone types
            Write(@"CONTACTITEMTYPE", eContactMethod.Telephone.ToString(), @"Telephone", eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"CONTACTITEMTYPE", eContactMethod.Mobile.ToString(), @"Mobile", eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"CONTACTITEMTYPE", eContactMethod.Fax.ToString(), @"Fax", eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"CONTACTITEMTYPE", eContactMethod.Email.ToString(), @"E-mail", eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"CONTACTITEMTYPE", eContactMethod.URL.ToString(), @"Web", eGlobalSettingLockAndNotificationMode.DONTLock);

            // reminders (system default for if a reminder isn't set.  - NB the language translation must be feasible for the translation
            // to take effect so don't change the value!
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eReminderSource.Diary), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eReminderSource.Tool), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eReminderSource.Vehicle), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eReminderSource.Project), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.StickyNote), eReminderType.Sticky.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.Message), eReminderType.PersistentUnintrusive.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eReminderSource.Contract), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eReminderSource.ContractVisit), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);

            // LSCC15040  change to eReminderType.Unintrusive;
            Settings.Message.MessageSendSuccess = eReminderType.Unintrusive;
            Settings.Message.MessageFailureAttempt1 = eReminderType.Unintrusive;
            Settings.Message.MessageFailureAttempt2 = eReminderType.PersistentUnintrusive;
            Settings.Message.MessageFailureAttempt3 = eReminderType.Intrusive;

            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.Shutdown), eReminderType.Unintrusive.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.ShutdownImmediately), eReminderType.Unintrusive.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);

            // msg system tests
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.TestType1), eReminderType.Unintrusive.ToString(),  eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.TestType2), eReminderType.Intrusive.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.TestType3), eReminderType.IntrusiveWithSnooze.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.TestType4), eReminderType.PersistentUnintrusive.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.TestType5), eReminderType.Off.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);
            // non visual - do like a silent reminder.. e.g. log file
            Write(@"REMINDER", TReminder.InternalGlobalSettingValue(eInternalMessageType.NonVisual), eReminderType.Sound.ToString(), eGlobalSettingLockAndNotificationMode.DONTLock);

            // This runs after all the settings above have been written.
            Garrora.Skynet.Url.CreateSknetURLList();
        }

        /// <summary>
        /// -1 with no read options gives an unloaded object, because the other constructor only
        /// reads from the database for IDs above zero.
        /// </summary>
        public TGlobalSetting() : this(-1, eReadOptions.none)
        {
        }


        public bool IsSendToAll { get; set; } = true;


        public TGlobalSetting(int ItemID) : this(ItemID, eReadOptions.Archived)
        {
        }


        public TGlobalSetting(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History is turned off for every setting, whichever constructor is used.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #region "Methods"

        /// <summary>
        /// Returns an ID to the setting ID based on the section and key pairing, if they do not exist - one can be created if the create flag is set in which case the ID returned is the id of a newly created object
        /// If the global setting can't be found, or created, 0 is returned
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="create">Create a global setting from the section and key pairing if it does not already exist.  Note that if using a concurrent database, there will be a clash if two meet here,
        /// the first on creation, the second will throw an error.  We know about this and will need to sort it out at somepoint.</param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public TGlobalSetting(string section, string key, bool create, string defaultString) : this(-1, eReadOptions.Archived)
        {
            ID = this.GetID(section, key, create, defaultString);
            if (_ID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Returns an ID to the setting ID based on the section and key pairing, if they do not exist - one can be created if the create flag is set in which case the ID returned is the id of a newly created object
        /// If the global setting can't be found, or created, 0 is returned
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="create">Create a global setting from the section and key pairing if it does not already exist.  Note that if using a concurrent database, there will be a clash if two meet here,
        /// the first on creation, the second will throw an error.  We know about this and will need to sort it out at somepoint.</param>
        /// <param name="value">The value of the setting</param>
        /// <param name="description">The description of the setting</param>
        /// <returns></returns>
        public TGlobalSetting(string section, string key, bool create, string defaultString, string description) : this(-1, eReadOptions.Archived)
        {
            ID = this.GetID(section, key, create, defaultString, description);
            if (_ID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Get the ID of a setting from the section and key pairing, create a new setting if it does not exist
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="create"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public int GetID(string section, string key, bool create, string value)
        {
            // An empty description is stored when this overload creates a row.
            return GetID(section, key, create, value, "");
        }

        /// <summary>
        /// Get the ID of a setting from the section and key pairing, create a new setting if it does not exist. New settings include a description of what they're for.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="create"></param>
        /// <param name="defaultString"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public int GetID(string section, string key, bool create, string value, string description)
        {
            int id = 0;
            // Single quotes in section and key are doubled so that they stay inside the quoted
            // literals; the same text is reused for the retry after a key violation.
            string TempSql = Sql.Format(Sql.SqlServer.AddIsolationLevel(@"select ID from GlobalSetting where [Section] = '{0}' AND [Key] = '{1}' {!deleted} {!draft}"), EscapeSqlText(section), EscapeSqlText(key));
            // No value means no live row for the pair; a row that is found returns its ID even
            // when several rows share the pair.
            int? idTest = Sql.ExecuteGetFirstValue(TempSql);

            if (!idTest.HasValue)
            {
                if (create)
                {
                    try
                    {
                        // Add puts this instance into new-record state, so the fields must be set
                        // after it and before Update writes the row.
                        Add(false);
                        Section = section;
                        Key = key;
                        Value = value;
                        Description = description;
                        Update();
                        // ID is only valid after Update has written the row; before that it does
                        // not refer to a stored setting.
                        id = ID;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation)
                    {
                        // !! Unlikely but in the case of concurrency assume our insert failed because something just inserted our section/key PAIR in 
                        // between the transactions and retry the search...
                        idTest = Sql.ExecuteGetFirstValue(TempSql);
                        if (!idTest.HasValue)
                        {
                            // Zero is the "not found and not created" result that every Read
                            // overload tests for before falling back to its default.
                            id = 0;
                        }
                        else
                        {
                            id = idTest.Value;
                        }
                    }
                }
                else
                {
                    // Without create a missing pair is reported as zero and nothing is written.
                    id = 0;
                }
            }
            else
            {
                id = idTest.Value;
            }

            return id;
        }

        /// <summary>
        /// Get the ID of a setting from the section and key pairing - returns 0 if not found
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetID(string section, string key)
        {
            // Unlike the instance GetID this never creates a row and reads no isolation level, so
            // it returns zero for a missing pair.
            int id = Sql.ExecuteGetFirstValue(Sql.Format(@"select id from [GlobalSetting] where [section] = '{0}' and [key] = '{1}' {!dad}", EscapeSqlText(section), EscapeSqlText(key))) ?? 0;

            return id;
        }

        /// <summary>
        /// Gets the value string for the first setting to match the pair. Returns an empty string if no settings found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static String GetValue(string section, string key, bool useCache = true)
        {
            TDebug.Write(eDebugType.DeveloperSimon3, string.Format("Reading GlobalSettting from DB ({0} {1})", section, key));

            // A missing row or a null value both come back as an empty string, so callers cannot
            // tell an empty setting from an absent one.
            string value = Sql.ExecuteSQLGetFirstValueS(Sql.Format(@"select value from [GlobalSetting] where [section] = '{0}' and [key] = '{1}' {!dad}", EscapeSqlText(section), EscapeSqlText(key))) ?? "";

            return value;
        }

        public static bool SettingExists(string section, string key)
        {
            // create is false here, so checking existence never inserts a row.
            int id = new TGlobalSetting(section, key, false, "", "").ID;
            return id != 0;
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static String Read(string section, string key, string defaultValue)
        {
            return Read(section, key, defaultValue, false);
        }
        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static String Read(string section, string key, string defaultValue, bool create)
        {
            return Read(section, key, defaultValue, create, "");
        }

        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static string Read(string section, string key, string defaultValue, bool create, string description)
        {
            // Before initialisation the database is not queried at all, so the default is returned
            // even when create is true and nothing is stored.
            if (!TConst.GARRORA4_INIT_RUN)
            {
                System.Console.WriteLine(string.Format("An attempt was made to read TGlobalSetting before the database has been initialized. Default value used. Section: [{0}] Key [{1}]", section, key));
                return defaultValue;
            }

            string setting = "";
            // With create set, a missing pair is inserted with defaultValue as its stored value,
            // so later reads return that default from the database.
            TGlobalSetting item = new TGlobalSetting(section, key, create, defaultValue, description);
            // Zero means the pair is absent and was not created; a found row with a null value
            // returns null rather than the default.
            if (item.ID == 0)
            {
                setting = defaultValue;
            }
            else
            {
                setting = item.Value;
            }

            return setting;
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int Read(string section, string key, int defaultValue)
        {
            return Read(section, key, defaultValue, false);
        }
        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static int Read(string section, string key, int defaultValue, bool create)
        {
            return Read(section, key, defaultValue, create, "");
        }

        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static int Read(string section, string key, int defaultValue, bool create, string description)
        {
            // The default is stored as its ToString text when the row is created, so it reads back
            // through the same int parse.
            TGlobalSetting item = new TGlobalSetting(section, key, create, defaultValue.ToString(), description);
            if (item.ID == 0)
            {
                return defaultValue;
            }
            else
            {
                int result;
                // A stored value that does not parse as an int, such as "12.5" or an empty string,
                // yields the default rather than throwing.
                if (int.TryParse(item.Value, out result))
                {
                    return Convert.ToInt32(item.Value);
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool Read(string section, string key, bool defaultValue)
        {
            return Read(section, key, defaultValue, false);
        }
        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static bool Read(string section, string key, bool defaultValue, bool create)
        {
            return Read(section, key, defaultValue, create, "");
        }

        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static bool Read(string section, string key, bool defaultValue, bool create, string description)
        {
            // bool.ToString writes "True" or "False", which Boolean.TryParse reads back regardless
            // of case.
            TGlobalSetting item = new TGlobalSetting(section, key, create, defaultValue.ToString(), description);
            if (item.ID == 0)
            {
                return defaultValue;
            }
            else
            {
                bool result;
                // Text other than true or false, such as "1" or "yes", does not parse and falls
                // back to the default.
                if (Boolean.TryParse(item.Value, out result))
                {
                    return Convert.ToBoolean(item.Value);
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static DateTime Read(string section, string key, DateTime defaultValue)
        {
            return Read(section, key, defaultValue, false);
        }
        /// <summary>
        /// Create the new setting if it's not already found.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static DateTime Read(string section, string key, DateTime defaultValue, bool create)
        {
            // The default is stored with the current culture's DateTime.ToString when created,
            // while Write stores the "o" round-trip form; TryParse accepts both on the same
            // machine.
            TGlobalSetting item = new TGlobalSetting(section, key, create, defaultValue.ToString());
            if (item.ID == 0)
            {
                return defaultValue;
            }
            else
            {
                DateTime result;
                // TryParse and ConvertToDateTime both use the current culture, so a value written
                // under another culture may parse differently or fall back to the default.
                if (DateTime.TryParse(item.Value, out result))
                {
                    return Convert.ToDateTime(item.Value);
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static Decimal Read(string section, string key, Decimal defaultValue)
        {
            // create is always false here, so reading a missing decimal never inserts a row.
            TGlobalSetting item = new TGlobalSetting(section, key, false, defaultValue.ToString());
            if (item.ID == 0)
            {
                return defaultValue;
            }
            else
            {
                decimal result;
                // Parsing uses the current culture, so a stored "1.5" parses differently where the
                // comma is the decimal separator.
                if (Decimal.TryParse(item.Value, out result))
                {
                    return Convert.ToDecimal(item.Value);
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, string value, string description, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            // Writing always creates the row first when the pair is missing, then sets the value
            // again on the same object before updating.
            TGlobalSetting item = new TGlobalSetting(section, key, true, value);
            // Auditing defaults to true, so every write is audited unless a caller passes false.
            item.UseAuditingForThisObject = audit;
            // Only DONTLock changes the object; Lock leaves the locking setting as the base class
            // set it.
            if (lockMode == eGlobalSettingLockAndNotificationMode.DONTLock)
            {
                item.UseLockingForThisObject = false;
            }
            item.Value = value;
            item.Description = description;
            item.Update();
        }
        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, string value, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            Write(section, key, value, "", lockMode, audit);
        }
        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, DateTime value, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            // The "o" format gives a round-trip form such as 2020-01-31T09:30:00.0000000Z that
            // keeps the DateTimeKind.
            Write(section, key, value.ToString("o"), lockMode, audit);
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, int value, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            Write(section, key, value.ToString(), lockMode, audit);
        }

        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, bool value, string description, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            Write(section, key, value.ToString(), description, lockMode, audit);
        }
        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, bool value, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            Write(section, key, value.ToString(), lockMode, audit);
        }


        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, decimal value, string description, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            Write(section, key, value.ToString(), description, lockMode, audit);
        }
        /// <summary>
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string section, string key, decimal value, eGlobalSettingLockAndNotificationMode lockMode = eGlobalSettingLockAndNotificationMode.Lock, bool audit = true)
        {
            Write(section, key, value.ToString(), lockMode, audit);
        }

        /// <summary>
        /// For getting a section title
        /// </summary>
        /// <param name="section"></param>
        /// <returns>Returns a list of settings from the section title, but does cache the result since it's used to select a title I assume</returns>
        public static List<TGlobalSetting> GetListOfSection(String section)
        {
            string cacheKey = section ?? "";
            List<TGlobalSetting> sectionList;
            // The list is cached per section after the first read; a null section shares the
            // empty-string cache entry.
            if (!_getListOfSection.TryGetValue(cacheKey, out sectionList))
            {
                // The cached list holds the objects loaded at that moment, and later writes
                // through Write or Update do not touch this dictionary.
                sectionList = GetList(Sql.Format("select * from {0} where [section]='{1}' {!dad}", DatabaseTableName, EscapeSqlText(section)));
                _getListOfSection[cacheKey] = sectionList;
            }
            return sectionList;
        }

        public static List<TGlobalSetting> GetList()
        {
            return GetList(Sql.Format(@"select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Basic GetList
        /// </summary>
        /// 
        /// <param name="sqlText"></param>
        /// <returns></returns>
        static List<TGlobalSetting> GetList(string sqlText)
        {
            TGlobalSetting newRow = new TGlobalSetting();
            List<TGlobalSetting> returnList = new List<TGlobalSetting>();

            TSuperBase.DbContainer con = null;
            // -1 means no row limit; the check below only stops the loop when maxRows is zero or
            // more.
            int maxRows = -1;
            try
            {
                con = TSuperBase.GetListStart(sqlText, null);
                // A null reader is treated as no rows and returns an empty list; the finally block
                // still releases the container.
                if (((con.dataReader == null)))
                {
                    return returnList;
                }
                int rows = 0;
                while ((con.dataReader.Read()))
                {
                    rows += 1;
                    newRow = new TGlobalSetting();
                    newRow.LoadData(con.dataReader, false);
                    returnList.Add(newRow);
                    if ((maxRows >= 0 && rows >= maxRows))
                    {
                        break;
                    }

                }
            }
            finally
            {
                // This runs even when the loop throws, so the reader and connection opened by
                // GetListStart are always handed back.
                TSuperBase.GetListEnd(con, null);
            }
            return returnList;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL string literal
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string EscapeSqlText(string text)
        {
            // Null passes through unchanged; only the single-quote character is altered, for
            // example O'Brien becomes O''Brien.
            return text == null ? null : text.Replace("'", "''");
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Archiving keeps the old row rather than removing it, so earlier values stay
            // available for history and rollback.
            return eDeleteMethod.Archive; // Keep a history of changes and use for rollback
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList updateParameters = new ArrayList();
            int versionNumber = VersionNumber;

            // Nothing is written unless a field changed or this is a draft save, so an Update with
            // unchanged values is a no-op.
            if ((SomethingChanged || isDraft))
            {
                updateParameters.Add(new columnInfo("Section", Section));
                updateParameters.Add(new columnInfo("Key", Key));
                updateParameters.Add(new columnInfo("Value", Value));
                updateParameters.Add(new columnInfo("Description", Description));
                // DoUpdate may return a different ID than before, so the stored ID must be
                // replaced with its result.
                ID = DoUpdate(updateParameters, ref versionNumber, isDraft);
                // The version number is passed by reference and copied back so that the next
                // update checks against the version just written.
                VersionNumber = versionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // A missing column raises IndexOutOfRangeException, which is passed to
                // MissingColumnError with the table name.
                _Section = AssignValue(_Section, dr["Section"]);
                _Key = AssignValue(_Key, dr["Key"]);
                _Value = AssignValue(_Value, dr["Value"]);
                _Description = AssignValue(_Description, dr["Description"]);
            }
            catch (System.IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }        

        #endregion



        #region "Enums"

        #endregion



        #region "DatabaseFields"

        private string _Section;
        private string _Key;
        private string _Value;
        private string _Description;

        #endregion



        #region "Properties"

        [DatabaseFieldName("Section")]
        [DataMember]
        public string Section
        {
            get { return _Section; }
            set
            {
                // Each setter writes only when propertyChangeChecks allows it, and only then
                // raises afterPropertyChanged, which is what sets SomethingChanged for
                // UpdateSpecific.
                if (propertyChangeChecks(this, _Section, value, nameof(Section)))
                {
                    _Section = value;
                    // GetCurrentMethod inside a setter reports the accessor name such as
                    // "set_Section", not the bare property name.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Key")]
        [DataMember]
        public string Key
        {
            get { return _Key; }
            set
            {
                if (propertyChangeChecks(this, _Key, value, nameof(Key)))
                {
                    _Key = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Value")]
        [DataMember]
        public string Value
        {
            get { return _Value; }
            set
            {
                if (propertyChangeChecks(this, _Value, value, nameof(Value)))
                {
                    _Value = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Description")]
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value, nameof(Description)))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #endregion


        #region "Database Metadata"

        /// <summary>
        /// Both names are looked up once, when the type is first used, so TConst.ObjectMetadata
        /// must already contain an entry for TGlobalSetting.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TGlobalSetting)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TGlobalSetting)].FriendlyName;

        #endregion

        /// <summary>
        /// Section names shared by the settings classes.
        /// </summary>
        public static class eGeneral
        {
            public const string GENERAL = "GENERAL";
        }

        public static class eCRM
        {
            public const string CRM = "CRM";
        }

        public static class eSMTPGroup
        {
            public const string SMTP = "SMTP";
        }

        public static class eRates
        {
            public const string RATES = "RATES";
        }

        // Global settings for locking and auditing etc.
        public enum eGlobalSettingLockAndNotificationMode
        {
            /// <summary>
            /// The numbers are fixed explicitly so the meaning of each mode stays the same if
            /// members are reordered.
            /// </summary>
            Lock = 0,
            DONTLock = 1
        }       
        #region Private Variables
        /// <summary>
        /// Lists of settings keyed by Section - this speeds up looping through
        /// signle settings which we may have to do every so often to check something
        /// minor - for instance what colour to use for a tristate control, who to send
        /// alerts to, etc. etc. and so on.
        /// Getting 'listOfSource' hundreds of times would be a bad idea!
        /// </summary>
        private static Dictionary<string, List<TGlobalSetting>> _getListOfSection = new Dictionary<string, List<TGlobalSetting>>();
        #endregion
    }
}
