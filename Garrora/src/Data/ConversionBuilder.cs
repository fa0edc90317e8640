/*
 * Builds and runs parameterized INSERT statements that copy a v3 record into a v4 table, and
 * rewrites the text of imported notes. Builder adds one column and one parameter to its shared sql
 * string and p array for each non-empty value. RunConversion then appends the audit columns,
 * executes the insert, records the v3-to-v4 id mapping in TDataConversionLookup and clears its
 * per-call overrides. DCNoteProcessor queues TNoteContainer items and, in batches or on demand,
 * converts each note's content to HTML and plain text, writes both back to the note row and
 * reports progress through ProcessNoteProgress.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;

using Core.Exceptions;
using Core;
using static Core.Db;

namespace Garrora.Data
{
    #region Core Conversion Classes

    public partial class Conversion
    {

        #region Events

        public delegate bool OnRequestCustomerDelegate();
        /// <summary>
        /// Handler signature for OnError. RunConversion raises it with the caught
        /// CustomExceptionObject when an insert fails that way, and the insert's result is then 0.
        /// </summary>
        public delegate void OnErrorDelegate(Sql.DC.CustomExceptionObject excepiton);

        #endregion Events


        #region Delegates
        public delegate void FeedbackDelegate(int CurrentItem, int TotalItems, string message);
        public delegate void SectionDelegate(int CurrentItem, int TotalItems, string message);
        public delegate void AddressDelegate(int currItem, int Total);
        public delegate void NotesDelegate(int currItem, int Total);
        public delegate void ConversionFinishedDelegate();
        #endregion Delegates

        #region Builder 
        public partial class Builder
        {
            /// <summary>
            /// Overload for rows that keep their original creator and creation date. The two values
            /// fill AddedUserID, ModifiedUserID and DateAdded in the insert built by the
            /// three-argument overload.
            /// </summary>
            public int RunConversion(String v3Tablename, int v3ID, int CreatedUserID, DateTime createdDate)
            {
                AddedUserID = CreatedUserID;
                CreatedDate = createdDate;
                return RunConversion(v3Tablename, v3ID, "");
            }
            /// <summary>
            /// Overload used when the source row has no GUID, so an empty string is stored in the
            /// lookup instead.
            /// </summary>
            public int RunConversion(String v3Tablename, int v3ID)
            {
                return RunConversion(v3Tablename, v3ID, "");
            }
            /// <summary>
            /// Finishes and runs the insert that buildSql has been assembling. It adds v3ID and
            /// v3Table as ordinary values, removes the placeholder tokens and appends ten audit
            /// columns with literal values. It then executes the statement with p as parameters
            /// and, if that succeeds, records the v3-to-v4 mapping. Returns the new id, or 0 when
            /// the insert was rejected.
            /// </summary>
            public int RunConversion(String v3Tablename, int v3ID, string v3GUID)
            {
                AddValue("v3ID", v3ID);
                AddValue("v3Table", v3Tablename);
                // buildSql inserts each new column straight after its marker, so after values a
                // then b the list reads "{COLUMNS}, [b], [a]". Dropping the token together with
                // its comma leaves " [b], [a]". The values list is built in the same reversed
                // order, so columns and parameters stay paired.
                sql = sql.Replace("{COLUMNS},", "");
                sql = sql.Replace("{VALUES},", "");

                // By default, all imported records are NOT Deleted and NOT Archived
                int endOfCollumns = sql.IndexOf(")");
                // No values have been written into the text yet, so the first ")" closes the
                // column list and the ten audit columns go in just before it. They must match, in
                // order, the ten values inserted before the last ")" below.
                sql = sql.Insert(endOfCollumns, ", DateAdded, DateModified, AddedUserID, ModifiedUserID, Archived, Deleted, Demo, VersionNumber, CurrentVersion, __Draft");
                // Searched again because the insertion shifted the text; the last ")" closes the
                // values list.
                endOfCollumns = sql.LastIndexOf(")");

                // Uses the server's current time unless a creation date was supplied, in which
                // case the database config formats that date as a literal.
                string DateAdded = "GetDate()";
                if (CreatedDate.HasValue)
                {
                    DateAdded = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(CreatedDate.Value);
                }

                // Column order is DateAdded, DateModified, AddedUserID, ModifiedUserID, Archived,
                // Deleted, Demo, VersionNumber, CurrentVersion, __Draft. A supplied user id of 42
                // therefore yields ", <date>, GetDate(), 42, 42, 0, 0, 0, 1, 1, 0".
                if (AddedUserID > 0)
                {
                    sql = sql.Insert(endOfCollumns, $", {DateAdded}, GetDate(), {AddedUserID}, {AddedUserID}, 0, 0, 0, 1, 1, 0");
                }
                else
                {
                    // With no positive AddedUserID, DCUserID is written as both creator and
                    // modifier.
                    sql = sql.Insert(endOfCollumns, $", {DateAdded}, GetDate(), {DCUserID}, {DCUserID}, 0, 0, 0, 1, 1, 0");
                }




                sql = Sql.Convert(TContext.Current.DbConfig, sql);


                try
                {
                    // The value returned by ExecuteWithParms becomes v4ID and is recorded against
                    // the v3 id, table and GUID. If the execute throws, no mapping is recorded.
                    v4ID = Sql.DC.ExecuteWithParms(sql, false, p);
                    TDataConversionLookup.Add(v3ID, v3Tablename, v4ID, _v4TableName, v3GUID);
                }
                catch (GarroraKeyViolation)
                {
                    // A key violation is swallowed: the row is skipped, nothing is added to the
                    // lookup and the method reports 0. Exception types other than the two caught
                    // here propagate to the caller.
                    System.Console.WriteLine("Exception GarroraKeyViolation was ignored");
                    v4ID = 0;
                }
                catch (Sql.DC.CustomExceptionObject ex)
                {
                    v4ID = 0;
                    // Copied to a local first, so a handler removed between the null check and the
                    // call cannot cause a NullReferenceException.
                    OnErrorDelegate handler = OnError;
                    if (handler != null)
                    {
                        handler(ex);
                    }
                }



                // There was a bug on the original release whereby the address.grouping field was not being set.
                // prompting the change
                if (v3Tablename.ToLower() == "address")
                {
                    // Address rows get grouping set to their own new id. This runs even when the
                    // insert failed, in which case v4ID is 0.
                    sql = $"update [address] set [grouping] = id where id = {v4ID}";
                    v4ID = Sql.DC.ExecuteWithParms(sql, false);
                }

                // Resets the per-call user and date overrides so they do not carry into the next conversion.
                AddedUserID = 0;
                CreatedDate = null;

                return v4ID;

            }

            private string cleanInsertSQL(string sqlValue)
            {
                sqlValue = sqlValue.Replace("'", "'");
                return sqlValue;
            }

            /// <summary>
            /// Adds one value to the statement being built: the value is appended to p, its column
            /// name goes after the column marker and its parameter name after the value marker.
            /// Null values and values whose ToString is empty are skipped, so their column is
            /// omitted and the table supplies its own value. For the third accepted value,
            /// columnCount becomes 3, the value lands in p[2] and its parameter name comes from
            /// GetParamName(2).
            /// </summary>
            private string buildSql(string v4ColumnName, object v3ColumnValue)
            {
                if (v3ColumnValue != null && !String.IsNullOrEmpty(v3ColumnValue.ToString()))
                {
                    if (v3ColumnValue.GetType() == typeof(string))
                    {
                        v3ColumnValue = cleanInsertSQL(v3ColumnValue.ToString());
                    }

                    columnCount++;

                    p = (object[])Utils.ResizeArray(p, columnCount);
                    p[columnCount - 1] = v3ColumnValue;

                    string DBColName;
                    int placemarker;

                    DBColName = Sql.DC.GetParamName(columnCount - 1);

                    // The column name is wrapped in brackets so names with spaces or reserved
                    // words still parse.
                    placemarker = sql.IndexOf(colmnMarker) + colmnMarker.Length;
                    sql = sql.Insert(placemarker, ", [" + v4ColumnName + "]");

                    placemarker = sql.IndexOf(valueMarker) + valueMarker.Length;
                    sql = sql.Insert(placemarker, ", " + DBColName + "");

                }

                return sql;


            }
        }
        #endregion

        #region AccessAddress
        public struct v3Address
        {
            public string add1;
            public string add2;
            public string add3;
            public string postcode;
        }
        #endregion

        #region Recurring Patterns

        public enum eRecurringType
        {
            Daily,
            Weekly,
            Monthly,
            Yearly
        }
        public enum eRecurringRangeType
        {
            NoEndDate,
            EndAfterOccurences,
            EndBy
        }
        #endregion
    }

    #endregion

    /// <summary>
    /// Queues TNoteContainer items and rewrites each note's Notes_HTML and Notes_PlainText columns
    /// from its stored content. This happens either in batches through the OnNoteAdded handler or
    /// all at once through ProcessNotes.
    /// </summary>
    public class DCNoteProcessor
    {
        #region Constructor 

        public DCNoteProcessor()
        {
            OnNoteAdded += new OnNoteAddedHanlder(DCNoteProcessor_OnNoteAdded);
        }
        #endregion

        #region Events
        public delegate void OnNoteAddedHanlder();
        public event OnNoteAddedHanlder OnNoteAdded;
        public event ExposeProcessedNotesDelegate ProcessNoteProgress;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the live list, not a copy, so callers see and can change the pending queue
        /// directly.
        /// </summary>
        public List<TNoteContainer> Notes
        {
            get
            {
                return _Notes;
            }
        }
        public void AddNote(TNoteContainer noteContainer)
        {
            _Notes.Add(noteContainer);
        }

        public int threadCount;

        #endregion

        #region Private Methods

        void DCNoteProcessor_OnNoteAdded()
        {

            // Below 100 queued notes nothing happens; at or above that count the whole queue is
            // processed.
            if (_Notes.Count < MAX_NOTES_BEFORE_PROCESS)
            {
                return;
            }

            // The queue is copied and cleared before processing, so the batch runs on the snapshot
            // and _Notes starts empty for notes queued afterwards.
            var tmpList = new List<TNoteContainer>();
            tmpList.AddRange(_Notes);
            _Notes.Clear();

            NotesProcessor(tmpList);
        }

        /// <summary>
        /// Processes whatever is queued in place without clearing the queue, so a second call
        /// updates the same notes again.
        /// </summary>
        public void ProcessNotes()
        {
            NotesProcessor(_Notes);
        }

        void NotesProcessor(List<TNoteContainer> ProcessNotes)
        {
            Process(ProcessNotes);
        }

        /// <summary>
        /// Takes an object and casts it to List&lt;TNoteContainer&gt;. Because the cast sits
        /// outside the try, any other argument throws an InvalidCastException that the catch below
        /// does not handle.
        /// </summary>
        private void Process(object processList)
        {
            string plainTxt, contents;

            var processNotes = (List<TNoteContainer>)processList;
            // The progress handler is read once, so subscribers added during the run are first
            // called on the next run.
            ExposeProcessedNotesDelegate handler = this.ProcessNoteProgress;

            try
            {
                for (int i = 0; i < processNotes.Count; i++)
                {
                    if (!String.IsNullOrEmpty(processNotes[i].NoteContent))
                    {
                        // RTF content is converted to HTML first; any other content is passed on
                        // unchanged as the HTML text.
                        if (Utils.IsTextRTF(processNotes[i].NoteContent))
                        {
                            contents = Utils.RTFtoHTML(processNotes[i].NoteContent);
                        }
                        else
                        {
                            contents = processNotes[i].NoteContent;
                        }

                        plainTxt = Garrora.HTMLParser.TParseFunctions
                                         .GetPlainText(
                                                       contents,
                                                       Garrora.HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting
                                                      );

                        // Writes only when there is something to store. The note id is formatted
                        // into the statement, while the two texts go in as parameters 0 and 1,
                        // with null turned into an empty string.
                        if (!String.IsNullOrEmpty(contents) || !String.IsNullOrEmpty(plainTxt))
                        {
                            try
                            {
                                Sql.DC.ExecuteWithParms(String.Format("update note set Notes_HTML={0}, Notes_PlainText={1} Where id = {2}",
                                                       Sql.DC.GetParamName(0), 
                                                       Sql.DC.GetParamName(1), 
                                                       processNotes[i].NoteID),
                                                       false,
                                                       new object[] { contents ?? String.Empty, plainTxt ?? String.Empty });
                            }
                            catch (Exception noteEx)
                            {
                                // A failure on one note is logged and the loop moves on to the
                                // next note.
                                System.Console.WriteLine(noteEx.ToString());
                            }
                        }
                    }

                    // Progress is reported for every index, including notes skipped for empty
                    // content. The last call passes Count - 1 with Count, for example 99 of 100.
                    if (handler != null)
                    {
                        handler(i, processNotes.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as one in RTF conversion or plain-text extraction, ends
                // the loop at that note and leaves the later notes unprocessed.
                System.Console.WriteLine(ex.ToString());
            }

            threadCount--;
        }

        #endregion

        #region Delegate

        public delegate void ExposeProcessedNotesDelegate(int processCount, int maxCount);
        #endregion 

        #region Properties

        /// <summary>
        /// Queue size that triggers automatic processing in DCNoteProcessor_OnNoteAdded.
        /// </summary>
        int MAX_NOTES_BEFORE_PROCESS = 100;
        private List<TNoteContainer> _Notes = new List<TNoteContainer>();
        #endregion

    }
    public class TNoteContainer
    {
        #region Properties

        public int NoteID
        {
            get
            {
                return _NoteID;
            }
        }

        public string NoteContent
        {
            get
            {
                return _NoteContent;
            }
        }

        public bool Processed
        {
            get
            {
                return _Processed;
            }
            set
            {
                _Processed = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The id and content are fixed at construction; only Processed can change afterwards.
        /// </summary>
        public TNoteContainer(int noteID, string contents)
        {
            _NoteContent = contents;
            _NoteID = noteID;
        }
        #endregion

        #region Private Members

        private int _NoteID;
        private string _NoteContent;
        private bool _Processed;
        #endregion
    }
}
