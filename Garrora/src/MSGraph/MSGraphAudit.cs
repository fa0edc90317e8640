/*
 * Records audit messages about Microsoft Graph work in two places. The first is an optional
 * tab-separated text file, written for any message whenever MSGraphManager.LogAllAuditTextFile is
 * set. The second is the TAudit store, reached through WriteFinal and filtered by the static
 * WriteMode. An instance carries context (user, client, account, calendar ID, related item) that
 * is stamped onto each entry. In ErrorsAndRelated mode it holds back non-error messages for the
 * current related item and flushes them just before that item's first error. The static overloads
 * take their context as arguments and keep no buffer. Setting RelatedItem or calling a Reset
 * method empties the buffer, so set the item before writing its messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrora.Data;
using Microsoft.Identity.Client;
using Garrora.MSGraph.DBHelper;



namespace Garrora.MSGraph
{
    public class MSGraphAudit
    {
        public enum MSGraphAuditWriteMode
        {
            /// <summary>
            /// These modes filter only what reaches TAudit; the text file gets everything.
            /// Numbering starts at 1, so an unset value of 0 matches no case and nothing is
            /// written.
            /// </summary>
            All = 1,
            ErrorAndWarning,
            ErrorOnly,
            ErrorsAndRelated
        }

        private TBase _relatedItem = null;
        /// <summary>
        /// Once true, every later instance Write for the same related item goes straight to TAudit
        /// in ErrorsAndRelated mode instead of being buffered.
        /// </summary>
        private bool _relatedHasErrored = false;

        public TUser User
        {
            get; set;
        }
        public MSGraphClient Client
        {
            get; set;
        }
        public IAccount RelatedAccount
        {
            get; set;
        }
        public string RelatedCalendarID
        {
            get; set;
        }
        public TBase RelatedItem
        {
            get
            {
                return _relatedItem;
            }
            // Assigning any value, even the same item, throws away buffered messages unwritten and
            // re-arms the first-error flush.
            set
            {
                _relatedAuditCache.Clear();
                _relatedHasErrored = false;
                _relatedItem = value;
            }
        }

        public MSGraphAudit()
        {

        }

        public MSGraphAudit(MSGraphClient client, TUser user)
        {
            Client = client;
            User = user;
        }

        /// <summary>
        /// Clears every piece of context; assigning RelatedItem repeats the buffer clear, which
        /// does no harm.
        /// </summary>
        public void ResetAll()
        {
            _relatedAuditCache.Clear();
            _relatedHasErrored = false;
            User = null;
            Client = null;
            RelatedAccount = null;
            RelatedCalendarID = null;
            RelatedItem = null;

        }

        /// <summary>
        /// Unlike ResetAll, this keeps User and Client so one instance can move on to the next
        /// item.
        /// </summary>
        public void ResetRelated()
        {
            _relatedAuditCache.Clear();
            _relatedHasErrored = false;
            RelatedAccount = null;
            RelatedCalendarID = null;
            RelatedItem = null;
        }

        /// <summary>
        /// Writes only to the text file with the label "Log Only" and never reaches TAudit,
        /// whatever WriteMode is.
        /// </summary>
        public void LogOnly(string message)
        {
            if (!string.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
            {
                try
                {
                    using (StreamWriter w = File.AppendText(MSGraphManager.LogAllAuditTextFile))
                    {
                        // The fields are time, level, table, item ID, message, user, account,
                        // calendar and session; null context parts become empty fields.
                        w.WriteLine(DateTime.Now.ToString() + "\t" + "Log Only" + "\t" + RelatedItem?.DatabaseTable.ToString() + "\t" + RelatedItem?.ID.ToString() + "\t" + message + "\t" + User?.DisplayName + "\t" + RelatedAccount?.Username + "\t" + RelatedCalendarID + "\t" + Client?.SessionID);
                    }
                }
                catch (Exception ex)
                {
                    // File failures are printed and swallowed, so logging can never break the
                    // caller.
                    Console.WriteLine("logging all audit to text file failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Static, so one setting is shared by every instance and by the static overloads.
        /// </summary>
        public static MSGraphAuditWriteMode WriteMode { get; set; } = MSGraphAuditWriteMode.ErrorsAndRelated;
        public void Write(TConst.eAuditLevel auditLevel, string message)
        {
            if (!string.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
            {
                try
                {
                    using (StreamWriter w = File.AppendText(MSGraphManager.LogAllAuditTextFile))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "\t" + auditLevel.ToString() + "\t" + RelatedItem?.DatabaseTable.ToString() + "\t" + RelatedItem?.ID.ToString() + "\t" + message + "\t" + User?.DisplayName + "\t" + RelatedAccount?.Username + "\t" + RelatedCalendarID + "\t" + Client?.SessionID);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("logging all audit to text file failed: " + ex.Message);
                }
            }



            // The text file has already been written above; these flags decide only the TAudit
            // path.
            bool doWrite = false;
            bool addToRelatedCache = false;
            bool clearAndWriteAll = false;
            switch (WriteMode)
            {
                case MSGraphAuditWriteMode.All:
                    doWrite = true;
                    break;
                case MSGraphAuditWriteMode.ErrorAndWarning:
                    doWrite = auditLevel == TConst.eAuditLevel.Error || auditLevel == TConst.eAuditLevel.Warning;
                    break;
                case MSGraphAuditWriteMode.ErrorOnly:
                    doWrite = auditLevel == TConst.eAuditLevel.Error;
                    break;
                case MSGraphAuditWriteMode.ErrorsAndRelated:
                    // Trace: Information A and Warning B are buffered; Error C flushes A then B,
                    // then writes C; a later Information D is written at once because the flag is
                    // now set.
                    if (!_relatedHasErrored && auditLevel == TConst.eAuditLevel.Error)
                    {
                        clearAndWriteAll = true;
                        doWrite = true;
                        _relatedHasErrored = true;
                    }
                    else if (!_relatedHasErrored && auditLevel != TConst.eAuditLevel.Error)
                    {
                        addToRelatedCache = true;
                    }
                    else
                    {
                        doWrite = true;
                    }
                    break;
                default:
                    break;
            }


            if (clearAndWriteAll)
            {
                // Buffered entries are written with the context as it is now, not as it was when
                // they were buffered.
                foreach (var rm in _relatedAuditCache)
                {
                    WriteFinal(rm.Item1, rm.Item2, Client, User, RelatedAccount, RelatedCalendarID, RelatedItem);
                }
                _relatedAuditCache.Clear();
            }
            if (doWrite)
            {
                WriteFinal(auditLevel, message, Client, User, RelatedAccount, RelatedCalendarID, RelatedItem);
            }
            if (addToRelatedCache)
            {
                // The buffer grows only until the first error or a reset; nothing else limits its
                // size.
                _relatedAuditCache.Add((auditLevel, message));
            }
        }

        private List<(TConst.eAuditLevel, string)> _relatedAuditCache = new List<(TConst.eAuditLevel, string)>();

        /// <summary>
        /// Uses only the passed context, not this instance's properties, and no related item.
        /// Because it goes through the static Write, ErrorsAndRelated acts like ErrorOnly here.
        /// </summary>
        public void WriteWithTempDetails(TConst.eAuditLevel auditLevel, string message, MSGraphClient client = null, TUser user = null, IAccount account = null, string calendarID = null)
        {
            Write(auditLevel, message, client, user, account, calendarID, (TBase)null);
        }

        private static void WriteFinal(TConst.eAuditLevel auditLevel, string message, MSGraphClient client = null, TUser user = null, IAccount account = null, string calendarID = null, TBase relatedItem = null)
        {
            string userString = user != null ? user.DisplayName : null;
            string accountString = account != null ? account.Username : null;
            string sessionString = client?.SessionID;

            // Without a related item, an empty table name and ID 0 are stored.
            if (relatedItem != null)
            {
                TAudit.Write(auditLevel, TConst.AuditType.MSGraph, message, relatedItem, relatedItem.DatabaseTable, relatedItem.ID, userString, accountString, sessionString);
            }
            else
            {
                TAudit.Write(auditLevel, TConst.AuditType.MSGraph, message, (TBase)null, "", 0, userString, accountString, sessionString);
            }
        }

        /// <summary>
        /// Same text-file and filter logic as the instance Write, but with no buffer or error flag.
        /// </summary>
        public static void Write(TConst.eAuditLevel auditLevel, string message, MSGraphClient client = null, TUser user = null, IAccount account = null, string calendarID = null, TBase relatedItem = null)
        {

            if (!string.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
            {
                try
                {
                    using (StreamWriter w = File.AppendText(MSGraphManager.LogAllAuditTextFile))
                    {
                        w.WriteLine(DateTime.Now.ToString() + "\t" + auditLevel.ToString() + "\t" + relatedItem?.DatabaseTable.ToString() + "\t" + relatedItem?.ID.ToString() + "\t" + message + "\t" + user?.DisplayName + "\t" + account?.Username + "\t" + calendarID + "\t" + client?.SessionID);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("logging all audit to text file failed: " + ex.Message);
                }
            }

            bool doWrite = false;

            switch (WriteMode)
            {
                case MSGraphAuditWriteMode.All:
                    doWrite = true;
                    break;
                case MSGraphAuditWriteMode.ErrorAndWarning:
                    doWrite = auditLevel == TConst.eAuditLevel.Error || auditLevel == TConst.eAuditLevel.Warning;
                    break;
                case MSGraphAuditWriteMode.ErrorOnly:
                // With no buffer to draw on, ErrorsAndRelated falls back to writing errors only.
                case MSGraphAuditWriteMode.ErrorsAndRelated:
                    doWrite = auditLevel == TConst.eAuditLevel.Error;
                    break;
                default:
                    break;
            }



            if (doWrite)
            {
                WriteFinal(auditLevel, message, client, user, account, calendarID, relatedItem);
            }
        }

        /// <summary>
        /// Writes with no context at all, so user, account, session and item fields stay empty.
        /// </summary>
        public static void WriteText(TConst.eAuditLevel auditLevel, string message)
        {
            Write(auditLevel, message, null, null, null, null, null);
        }

        /// <summary>
        /// Writes an Information entry straight to TAudit, ignoring WriteMode and the text file,
        /// with data1 to data3 in the trailing slots. It keeps the new ID, disposes the returned
        /// object, and rereads that row as an AuditModel; First throws if the row is not found.
        /// </summary>
        public static AuditModel CreatePlaceholderModel(TContext.TContextInfo contextInfo, string placeHolderDetails, string data1, string data2, string data3, TBase relatedObject = null)
        {
            var markerAudit = TAudit.WriteAndGet(TConst.eAuditLevel.Information, TConst.AuditType.MSGraph, placeHolderDetails, relatedObject, relatedObject?.DatabaseTable ?? "", relatedObject?.ID ?? 0, data1, data2, data3);
            int auditID = markerAudit.ID;
            markerAudit.Dispose();


            return MSGraphDBHelper.GetList<AuditModel>(contextInfo.DbConfig, Sql.Format(contextInfo.DbConfig, @"select * from [Audit] where [ID]={0} {!dad}", auditID)).First();

        }

    }
}
