/*
 * Holds system-wide options as static properties: most go through TGlobalSetting under the
 * "SYSTEM" section, a few through TUserSetting or TUserMachineSetting, and the expiry and last-run
 * dates through ProgramData files. AUDIT_REMINDER and AUDIT_USERLAYOUT read once through GetValue
 * into nullable fields and then return the cached value until that field is set back to null; the
 * other properties read the store on every get. The unpreferred-postman list is one pipe-joined
 * string, so each change reads it into a list, edits it and writes the whole string back.
 * ExpireDateInDB keeps a per-machine minute count from 1 January 2010 in the global settings.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using System.Linq;
using Core.Exceptions;

namespace Garrora
{
    public partial class Settings
    {
        public partial class System
        {
            #region Reminder

            /// <summary>
            /// Audit The TReminder object
            /// </summary>
            public static bool AUDIT_REMINDER
            {
                // The first get reads the store and keeps the result in the nullable field; later
                // gets return that field without touching TGlobalSetting.
                get { return GetValue("Audit Reminder", ref _AUDIT_REMINDER, false, "The TReminder object"); }
            }

            #endregion

            #region UserLayout

            /// <summary>
            /// Audit The TUserLayout object
            /// </summary>
            public static bool AUDIT_USERLAYOUT
            {
                get { return GetValue("Audit UserLayout", ref _AUDIT_USERLAYOUT, false, "The TUserLayout object"); }
            }

            #endregion

            public static bool AUDIT_MEMORY
            {
                get
                {
                    // Not cached: every get calls TGlobalSetting.Read, so a value written by
                    // another caller is seen on the next read.
                    return TGlobalSetting.Read("SYSTEM", "Audit Memory Use", false, true, "Memory Use");
                }
                
                set
                {
                    TGlobalSetting.Write("SYSTEM", "Audit Memory Use", value, "Memory Use");
                }
            }

            public static bool DemoDatesAdjusted
            {
                get
                {
                    return TGlobalSetting.Read("SYSTEM", "Demo dates adjusted", false, false, "");
                }

                set
                {
                    TGlobalSetting.Write("SYSTEM", "Demo dates adjusted", value, "");
                }
            }

            public static bool IsDemoDatabase
            {
                get
                {
                    return TGlobalSetting.Read("SYSTEM", "Demo database", false, false, "");
                }

                set
                {
                    TGlobalSetting.Write("SYSTEM", "Demo database", value, "");
                }
            }

            public static bool ShowTransportOptionsInDBSettings
            {
                get
                {
                    return TGlobalSetting.Read("SYSTEM", "ShowTransportOptionsInDBSettings", false);
                }

                set
                {
                    TGlobalSetting.Write("SYSTEM", "ShowTransportOptionsInDBSettings", value);
                }
            }

            /// <summary>
            /// Stored through TUserSetting instead of TGlobalSetting, so it is kept apart from the
            /// global SYSTEM values even though the section name is the same.
            /// </summary>
            public static bool ShowGettingStartedLive
            {
                get
                {
                    return TUserSetting.Read("SYSTEM", "Show getting started live", false);
                }

                set
                {
                    TUserSetting.Write("SYSTEM", "Show getting started live", value);
                }
            }

            public static bool RequestLicenceAgreement
            {
                get
                {
                    return TGlobalSetting.Read("SYSTEM", "Request Licence Agreement", false);
                }

                set
                {
                    TGlobalSetting.Write("SYSTEM", "Request Licence Agreement", value);
                }
            }

            /// <summary>
            /// Stored through TUserMachineSetting, a third store separate from both TGlobalSetting
            /// and TUserSetting; defaults to String.Empty.
            /// </summary>
            public static string LicenceAgreementWindowsUserName
            {
                get
                {
                    return TUserMachineSetting.Read("SYSTEM", "Licence Agreement User", String.Empty);
                }

                set
                {
                    TUserMachineSetting.Write("SYSTEM", "Licence Agreement User", value);
                }
            }

            public static int MAIN_FORM_TIMER
            {
                // Defaults to 15; the stored description says the value is in seconds.
                get { return TGlobalSetting.Read("SYSTEM", "Main Form Timer", 15, true, "TfrmMain.timerReminders.Interval (in seconds)"); }
                set { TGlobalSetting.Write("SYSTEM", "Main Form Timer", value, "TfrmMain.timerReminders.Interval (in seconds)"); }
            }

            #region UnpreferredPostmen

            /// <summary>
            /// Names are compared and stored in lower case, so "PC-01" is saved as "pc-01" and a
            /// later add of "Pc-01" finds it and writes nothing. The list is written back only when
            /// a name was actually added.
            /// </summary>
            public static void AddToUnpreferredPostmen(string machineName)
            {
                var l = _UnpreferredPostmenList;
                if (!l.Contains(machineName.ToLower()))
                {
                    l.Add(machineName.ToLower());
                    _UnpreferredPostmenList = l;
                }
            }

            /// <summary>
            /// List.Remove drops just the first matching entry, and the string is written back even
            /// when nothing was removed.
            /// </summary>
            public static void RemoveFromUnpreferredPostmen(string machineName)
            {
                var l = _UnpreferredPostmenList;
                l.Remove(machineName.ToLower());
                _UnpreferredPostmenList = l;
            }

            public static bool IsUnpreferredPostmen(string machineName)
            {
                // The argument is lower-cased before the check, so it matches entries added
                // through AddToUnpreferredPostmen whatever the caller's casing.
                return _UnpreferredPostmenList.Contains(machineName.ToLower());
            }

            /// <summary>
            /// Each get builds a new list from the stored string, so edits to that list are lost
            /// unless it is assigned back through the setter, which is why AddToUnpreferredPostmen
            /// and RemoveFromUnpreferredPostmen both reassign it. Split on an empty stored string
            /// gives one empty entry, so after the first add of "a" the stored text is "|a". A name
            /// containing '|' would come back as two entries.
            /// </summary>
            private static List<string> _UnpreferredPostmenList
            {
                get
                {
                    return _UnpreferredPostmen.Split('|').ToList();
                }
                set
                {
                    _UnpreferredPostmen = String.Join("|", value.ToArray());
                }
            }

            private static string _UnpreferredPostmen
            {
                get { return TGlobalSetting.Read("SYSTEM", "Unpreferred Postmen", "", false, "Which PC(s) should ideally not be the postman (but will, if nothing else is running)"); }
                set { TGlobalSetting.Write("SYSTEM", "Unpreferred Postmen", value, "Which PC(s) should ideally not be the postman (but will, if nothing else is running)"); }
            }
            #endregion

            public static string PreferedPostman
            {
                // Stored exactly as given; unlike the unpreferred list it is not lower-cased here.
                get { return TGlobalSetting.Read("SYSTEM", "Prefered Postman", "", false, "Which PC, if running, should be the postman (if a server is running, it overrides this)"); }
                set { TGlobalSetting.Write("SYSTEM", "Prefered Postman", value, "Which PC, if running, should be the postman (if a server is running, it overrides this)"); }
            }

            #region Proxy
            public static bool UseProxy
            {
                get { return TGlobalSetting.Read("SYSTEM", "Use Proxy", false, false, "Use Proxy"); }
                set { TGlobalSetting.Write("SYSTEM", "Use Proxy", value, "Use Proxy"); }
            }

            public static string ProxyServer
            {
                get { return TGlobalSetting.Read("SYSTEM", "Proxy Address", "", false, "Proxy server"); }
                set { TGlobalSetting.Write("SYSTEM", "Proxy Address", value, "Proxy server"); }
            }

            public static int ProxyPort
            {
                // Passes 80 as the default port.
                get { return TGlobalSetting.Read("SYSTEM", "Proxy Port", 80, false, "Proxy port"); }
                set { TGlobalSetting.Write("SYSTEM", "Proxy Port", value, "Proxy port"); }
            }

            public static bool UseProxyUser
            {
                get { return TGlobalSetting.Read("SYSTEM", "Use Proxy User", false, false, "Use Proxy User"); }
                set { TGlobalSetting.Write("SYSTEM", "Use Proxy User", value, "Use Proxy User"); }
            }

            public static string ProxyUsername
            {
                get { return TGlobalSetting.Read("SYSTEM", "Proxy Username", "", false, "Proxy Username"); }
                set { TGlobalSetting.Write("SYSTEM", "Proxy Username", value, "Proxy Username"); }
            }

            public static string ProxyPassword
            {
                get { return TGlobalSetting.Read("SYSTEM", "Proxy Password", "", false, "Proxy Password"); }
                set { TGlobalSetting.Write("SYSTEM", "Proxy Password", value, "Proxy Password"); }
            }
            #endregion

            #region Settings

            public static String NewsURL
            {
                get { return TGlobalSetting.Read("SYSTEM", "News URL", default_NewsURL, true); }
                set { TGlobalSetting.Write("SYSTEM", "News URL", value); }
            }

            public static string Database_GUID
            {
                // No setter, and a new Guid string is generated on every get and passed as the
                // default, so this class never writes the key itself.
                get { return TGlobalSetting.Read("SYSTEM", "Database GUID", Guid.NewGuid().ToString(), true); }
            }

            public static DateTime ExpireDateInDB
            {
                get
                {
                    // The date string has 01 for both day and month, so it parses to 1 January
                    // 2010 whichever order the current culture uses.
                    DateTime REC = DateTime.Parse("01-01-2010");
                    TUserInfo user = TBase.GetUserInfo();
                    DateTime result;
                    // The value is kept per machine as whole minutes after that base date, under
                    // "REC" followed by the machine name.
                    int expire = TGlobalSetting.Read("SYSTEM", "REC" + user.MachineName, 0);
                    result = REC.AddMinutes(expire);
                    // A stored 0 (or nothing stored, given the 0 default) lands exactly on the
                    // base date and is treated as unset: the activation date is used instead and
                    // its minute offset saved. For an activation date of 2 January 2010 00:30 that
                    // is 1440 + 30 = 1470 minutes.
                    if (result == REC)
                    {
                        result = TContext.Current.ActivationInfo.Date;
                        expire = (int)Math.Truncate(result.Subtract(REC).TotalMinutes);
                        TGlobalSetting.Write("SYSTEM", "REC" + user.MachineName, expire);
                    }
                    return result;
                }
                set
                {
                    DateTime REC = DateTime.Parse("01-01-2010");
                    TUserInfo user = TBase.GetUserInfo();
                    // Math.Truncate drops seconds, so setting 10:00:59 stores the minute for
                    // 10:00; dates before the base date give a negative count.
                    int expire = (int)Math.Truncate(value.Subtract(REC).TotalMinutes);
                    TGlobalSetting.Write("SYSTEM", "REC" + user.MachineName, expire);
                }
            }

            public static void ClearProgramDataFile()
            {
                // Only ProgramDataException is caught, so a failed clear is silent while any other
                // exception still reaches the caller.
                try
                {
                    if (ProgramData.Exists(_ProgramDataFile))
                    {
                        ProgramData.Clear(_ProgramDataFile);
                    }
                }
                catch (ProgramData.ProgramDataException)
                {
                }
            }
            
            /// <summary>
            /// Same pattern as ClearProgramDataFile, applied to the last-run file.
            /// </summary>
            public static void ClearLastRunProgramDataFile()
            {
                try
                {
                    if (ProgramData.Exists(_ProgramDataFileLastRun))
                    {
                        ProgramData.Clear(_ProgramDataFileLastRun);
                    }
                }
                catch (ProgramData.ProgramDataException)
                {
                }
            }


            public static DateTime? LastRunInMIS
            {
                get
                {
                    // Null is returned when the file is missing, when ProgramData throws
                    // ProgramDataException, or when the text is not a date.
                    DateTime? result = null;
                    try
                    {
                        String lastCompaniesHouseRunDateText;

                        if (ProgramData.Exists(_ProgramDataFileLastRun))
                        {
                            lastCompaniesHouseRunDateText = ProgramData.Read(_ProgramDataFileLastRun);
                            try
                            {
                                result = Convert.ToDateTime(lastCompaniesHouseRunDateText);
                            }
                            catch
                            {
                                // Any conversion failure clears the file, so a bad value is not
                                // read again and later gets return null until a new date is
                                // written.
                                ClearLastRunProgramDataFile();
                            }
                        }

                    }
                    catch (ProgramData.ProgramDataException)
                    {
                    }
                    return result;
                }

                set
                {
                    try
                    {
                        // Assigning null removes the file rather than writing an empty value.
                        if(value.HasValue)
                        {
                            ProgramData.Write(_ProgramDataFileLastRun, value.Value);
                        }
                        else
                        {
                            ClearLastRunProgramDataFile();
                        }
                    }
                    catch (ProgramData.ProgramDataException)
                    {
                    }            
                }
            }


            public static DateTime ExpireDateInMIS
            {
                get
                {
                    // DateTime.MinValue is the result when the file is missing, cannot be read or
                    // does not hold a date.
                    DateTime result = DateTime.MinValue;
                    try
                    {
                        String expirationDateText;
                        if (ProgramData.Exists(_ProgramDataFile))
                        {
                            expirationDateText = ProgramData.Read(_ProgramDataFile);
                            try
                            {
                                result = Convert.ToDateTime(expirationDateText);
                            }
                            catch
                            {
                                // An unparsable file is cleared, so later gets return
                                // DateTime.MinValue until a date is written.
                                ClearProgramDataFile();
                            }
                        }

                    }
                    catch (ProgramData.ProgramDataException)
                    {
                    }
                    return result;
                }

                set
                {
                    try
                    {
                        ProgramData.Write(_ProgramDataFile, value);
                    }
                    catch (ProgramData.ProgramDataException)
                    {
                    }

                    // The in-memory activation date is updated even when the file write above
                    // failed, because that failure is swallowed.
                    if (TContext.Current.ActivationInfo != null)
                    {
                        TContext.Current.ActivationInfo.Date = value;
                    }
                }
            }
            #endregion

            #region data version
            public class DataVersion
            {
                public static string MQ_REMINDER_CLEANUP_GUID_338
                {
                    // Defaults to an empty string; read and written as raw text with no caching.
                    get { return TGlobalSetting.Read("SYSTEM", "338 MQ/REMINDER CLEANUP GUID", ""); }
                    set { TGlobalSetting.Write("SYSTEM", "338 MQ/REMINDER CLEANUP GUID", value); }
                }
            }
            #endregion

            #region Helpers
            /// <summary>
            /// Reads the stored value into the cache field only when the field is null. A
            /// GarroraGeneralException caches the default instead, so the read is not retried
            /// until the field is cleared.
            /// </summary>
            private static bool GetValue(string key, ref bool? currentValue, bool defaultValue, string description)
            {
                // The ref parameter lets the caller's own static field act as the cache, so each
                // property keeps its value between calls.
                if (!currentValue.HasValue)
                {
                    try
                    {
                        currentValue = TGlobalSetting.Read("SYSTEM", key, defaultValue, true, description);
                    }
                    catch (GarroraGeneralException)
                    {
                        currentValue = defaultValue;
                    }

                }

                // Both branches above leave currentValue set, so Value cannot throw here.
                return currentValue.Value;
            }

            /// <summary>
            /// Sets these five nullable fields back to null, so any property that caches through
            /// GetValue in one of them reads the store again on its next get. The fields behind
            /// AUDIT_REMINDER and AUDIT_USERLAYOUT are not in this list and keep their cached
            /// values.
            /// </summary>
            public static void ResetAllDefaults()
            {
                _AUDIT = null;
                _KEEP_LOCK_HISTORY = null;
                _REMOTE_AUDIT = null;
                _AUDIT_LOCKS = null;
                _AUDIT_LICENCE = null;
            }
            #endregion

        }
    }
}
