/*
 * Stores a note attached to another record, pointing at it by table name plus either that record's
 * ID or, for addresses, its grouping, and keeps HTML, plain-text and markdown-formatted copies of
 * the text in step. Static helpers find a record's note by querying the note table, often trying a
 * typed note first and an untyped one as a fallback, and prefer text from TPowerNoteWrapper when
 * it has any. SetNotes finds or creates the note, sets its texts and calls Update, which reaches
 * UpdateSpecific to write the columns. Loading fills the backing fields through LoadDataSpecific,
 * and some getters rewrite stored columns straight away when they convert text on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Data.Common;
using Garrora.SpellChecker;
using Garrora.HTMLParser;
using Garrora.Notes;
using System.Text.RegularExpressions;
using System.Reflection;
using Garrora.Interfaces;
using Garrora.Printing.Parse;

namespace Garrora.Data
{
    [DataContract]
    public class TNote : TBase, IIsSyncable
    {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            public const string Notes = "Notes";
        }

        #region table information

        /// <summary>
        /// Both values are read from TConst.ObjectMetadata once, when the type is first
        /// initialised, and are what the two overrides below return.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TNote)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TNote)].FriendlyName;
        /// <summary>
        /// Plain property: it is not a data member and neither UpdateSpecific nor LoadDataSpecific
        /// touches it, so it lives only on this instance.
        /// </summary>
        public bool IsSendToAll { get; set; }
        public string PropertyNameFriendlyPrint
        {
            //start from 2nd character, search for capital letter, put a space before it
            get
            {
                // Only capitals that are not at the start of a word can match (\B), so the leading
                // letter never gets a space; for example, "CustomerName" becomes "Customer Name".
                // Property must not be null, since Regex.Replace rejects a null input.
                return Regex.Replace(Property, @"(\B[A-Z]+?(?=[A-Z][^A-Z])|\B[A-Z]+?(?=[^A-Z]))", " $1");
            }
        }
        #endregion

        /// <summary>
        /// Both overrides hand the static metadata values to TBase.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// The values are stored as their ints in the NoteType column and compared as ints in
        /// GetID, so moving or inserting a member changes what saved notes read back as.
        /// </summary>
        public enum eNoteType { CustomerTechNotes, JobsheetNote, SiteNotes, CustomerNotes, Note, CustomerProductNotes, CustomerJobNotes, MSGraphSignatureNotes }

        /// <summary>
        /// ForeignObject fills just one of _ForeignID and _ForeignGrouping and zeroes the other:
        /// grouping for addresses, ID for everything else.
        /// </summary>
        private int _ForeignID;
        private int _ForeignGrouping;
        private string _ForeignTable;
        private string _Notes;
        private string _Property;
        private eNoteType _NoteType;
        private string _Notes_PlainText;
        private string _Notes_Formatted;
        private string _Title;

        [DataMember]
        public int ForeignID
        {
            get
            {
                return _ForeignID;
            }
            set
            {
                // Each setter follows this pattern: only a value that propertyChangeChecks accepts
                // is stored, and afterPropertyChanged then receives the reflected accessor name,
                // here set_ForeignID.
                if (propertyChangeChecks(this, _ForeignID, value))
                {
                    this._ForeignID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string ForeignTable
        {
            get
            {
                return _ForeignTable;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value))
                {
                    this._ForeignTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int ForeignGrouping
        {
            get
            {
                return _ForeignGrouping;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignGrouping, value))
                {
                    _ForeignGrouping = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.HTML, false)]
        public string Notes
        {
            get
            {
                // Text still stored as RTF is converted to HTML once; the converted value replaces
                // _Notes, so later reads skip this branch, and a saved note (ID above 0) has its
                // Notes_HTML column rewritten at once, outside Update.
                if (Utils.IsTextRTF(this._Notes))
                {
                    this._Notes = Utils.RTFtoHTML(this._Notes);
                    if (this.ID > 0)
                    {
                        Sql.Execute(Sql.Format(" update [Note] set Notes_HTML='{0}' where ID={1}", Garrora.Data.Conversion.CleanInsertHTML(this._Notes), this.ID));
                    }
                }
                else if (string.IsNullOrEmpty(_Notes) && !string.IsNullOrEmpty(_Notes_PlainText))
                {
                    // When there is no HTML but there is plain text, the plain text becomes the
                    // HTML value and is written to Notes_HTML for a saved note; a new note (ID -1
                    // from the default constructor) only changes in memory.
                    if (this.ID > 0)
                    {
                        Sql.Execute(Sql.Format(" update [Note] set Notes_HTML='{0}' where ID={1}", Garrora.Data.Conversion.CleanInsertHTML(this._Notes_PlainText), this.ID));
                    }
                    this._Notes = this._Notes_PlainText;
                }
                return this._Notes;
            }
            set
            {
                if (propertyChangeChecks(this, _Notes, value))
                {
                    this._Notes = value;

                    //this makes sure the plain text is updated when the notes are saved
                    _Notes_PlainText = TParseFunctions.GetPlainText(value, TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Notes_PlainText_Trimmed
        {
            get
            {
                // Trims both ends, then removes every Environment.NewLine sequence, so lines are
                // joined with nothing between them; with a \r\n newline, " a\r\nb " gives "ab". A
                // null plain text yields an empty string.
                return Notes_PlainText?.Trim().Replace(Environment.NewLine, "") ?? string.Empty;
            }
        }

        [DataMember]
        public string Notes_PlainText
        {
            get
            {
                // Plain text is computed lazily: when empty it is derived through GetPlainText
                // from Notes and Notes_Formatted, and reading Notes here may itself run the RTF
                // conversion above; a saved note then has its Notes_PlainText column written
                // straight away.
                if (string.IsNullOrEmpty(_Notes_PlainText))
                {
                    var isHTML = false;
                    _Notes_PlainText = GetPlainText(this.Notes, this.Notes_Formatted, ref _Notes_PlainText, ref isHTML);

                    if (this.ID > 0)
                    {
                        Sql.Execute(Sql.Format(" update [Note] set Notes_PlainText='{0}' where ID={1}", Garrora.Data.Conversion.CleanInsertHTML(this._Notes_PlainText), this.ID));
                    }
                }
                return this._Notes_PlainText;
            }
            set
            {
                if (propertyChangeChecks(this, _Notes_PlainText, value))
                {
                    this._Notes_PlainText = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string Notes_Formatted
        {
            get
            {
                return this._Notes_Formatted;
            }
            set
            {
                if (propertyChangeChecks(this, _Notes_Formatted, value))
                {
                    this._Notes_Formatted = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Non-blank formatted text overwrites the plain text with the markdown's plain
                    // version, set directly with no change notification of its own. Callers that
                    // set Notes first and Notes_Formatted second, as both SetNotes overloads do,
                    // end with the markdown-derived plain text.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        _Notes_PlainText = MarkdownParser.GetPlainText(value);
                    }
                }
            }
        }

        /// <summary>
        /// The serialised member name is PropertyName, which is also the database column this
        /// property is stored in.
        /// </summary>
        [DataMember(Name="PropertyName")]
        public string Property
        {
            get
            {
                return _Property;
            }
            set
            {
                if (propertyChangeChecks(this, _Property, value))
                {
                    this._Property = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public eNoteType NoteType
        {
            get
            {
                return _NoteType;
            }
            set
            {
                if (propertyChangeChecks(this, _NoteType, value))
                {
                    this._NoteType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string NoteCreatedBy
        {
            // Derived on each read from the user IDs; the empty setter keeps it a data member
            // while any incoming value is dropped.
            get { return TUser.GetUserName(AddedUserID); }
            set { }
        }

        [DataMember]
        public string NoteModifiedBy
        {
            get { return TUser.GetUserName(ModifiedUserID); }
            set { }
        }

        public TBase ForeignObject
        {
            get
            {
                // An address is resolved from the stored grouping to its current version's ID,
                // since addresses are stored against their grouping; other tables are loaded by
                // the stored ID. Both reads use Any_USE_WITH_CARE.
                if (_ForeignTable == TAddress.DatabaseTableName)  //special case for address
                {
                    return new TAddress(TBase.GetCurrentVersionIDFromGrouping(_ForeignTable, _ForeignGrouping), TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                return Utils.ObjectFromTable(_ForeignTable, _ForeignID, TBase.eReadOptions.Any_USE_WITH_CARE);
            }
            set
            {
                // Writes the backing fields directly, so none of the change checks or
                // afterPropertyChanged calls of the other setters run, and value must not be null.
                // For an address ForeignID becomes 0 and the grouping is kept; otherwise the ID is
                // kept and ForeignGrouping becomes 0.
                _ForeignTable = value._databaseTableName;
                if (_ForeignTable == TAddress.DatabaseTableName) //special case for address
                {
                    _ForeignID = 0;
                    _ForeignGrouping = value.Grouping;
                }
                else
                {
                    _ForeignID = value.ID;
                    _ForeignGrouping = 0;
                }


            }
        }



        #region constructor
        /// <summary>
        /// -1 with no read options gives an unsaved note; the other constructor reads from the
        /// database only for IDs above 0.
        /// </summary>
        public TNote()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TNote(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is turned off for every note, whichever constructor is used.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion

        public override TBase Root
        {
            // FindRoot is asked for a TJob.
            get { return FindRoot(typeof(TJob)); }
        }




        /// <summary>
        /// Returns the HTML of the note of the given type for b, found by ID or, for an address, by
        /// grouping; an empty string when no such note exists.
        /// </summary>
        public static string GetNotes(TBase b, TNote.eNoteType noteType)
        {
            string s = "";

            int noteId = TNote.GetID(ForeignIDOrGrouping(b), b._databaseTableName, noteType);
            if (noteId> 0)
            {
                TNote note = new TNote(noteId, TBase.eReadOptions.Any_USE_WITH_CARE);
                s = note.Notes;
            }
            return s;
        }

        /// <summary>
        /// Text from TPowerNoteWrapper wins when it has notes, except for quotes, which always read
        /// the note table.
        /// </summary>
        public static string GetNotes(TBase b)
        {
            string s = "";
                                        //don't want to print the notes from the opportunity onto the quote!
            TPowerNoteWrapper powerNote = new Garrora.Notes.TPowerNoteWrapper(b, b.GetNotesPropertyValue(), false, Settings.General.UseTimestampOnNotesAndDescription);
            if (!powerNote.HasNotes || b.GetType() == typeof(TQuote))
            {

                // Companies and owner companies try a CustomerNotes note first and fall back to a
                // note of any type; addresses look up by grouping. A job gets no table note when
                // UseTimestampOnNotesAndDescription is on, so with no power notes it returns an
                // empty string.
                int noteId = 0;
                if (b.GetType() == typeof(TCompany) || b.GetType() == typeof(TOwnerCompany))
                {
                    noteId = TNote.GetID(b.ID, b._databaseTableName, TNote.eNoteType.CustomerNotes);
                    if (noteId < 1)
                        noteId = TNote.GetID(b.ID, b._databaseTableName);
                }
                else if (b.GetType() == typeof(TAddress))
                    noteId = TNote.GetID(b.Grouping, b._databaseTableName);
                else if (b.GetType() == typeof(TJob) && Settings.General.UseTimestampOnNotesAndDescription)
                    noteId = 0;
                else
                    noteId = TNote.GetID(b.ID, b._databaseTableName);
                
                if (noteId > 0)
                {
                    TNote note = new TNote(noteId, TBase.eReadOptions.Any_USE_WITH_CARE);
                    s = note.Notes;
                }
            }
            else
            {
                s = powerNote.Notes;
            }
            return s;
        }

        /// <summary>
        /// Plain-text variant: the wrapper is built with true and false here rather than false and
        /// the timestamp setting, there is no quote exception, and notes are read with AnyButDraft.
        /// </summary>
        public static string GetNotesPlain(TBase b, TNote.eNoteType noteType)
        {
            string s = "";

            TPowerNoteWrapper powerNote = null;
            powerNote = new Garrora.Notes.TPowerNoteWrapper(b, b.GetNotesPropertyValue(), true, false);

            if (!powerNote.HasNotes)
            {
                // The typed lookup runs first; only when it finds nothing does the fallback below
                // run, where companies (not owner companies) try CustomerNotes then any type,
                // addresses use grouping, and jobs get no special case.
                int noteId = TNote.GetID(ForeignIDOrGrouping(b), b._databaseTableName, noteType);
                if (noteId > 0)
                {
                    TNote note = new TNote(noteId, TBase.eReadOptions.AnyButDraft);
                    s = note.Notes_PlainText;
                }
                else
                {
                    if (b.GetType() == typeof(TCompany))
                    {
                        noteId = TNote.GetID(b.ID, b._databaseTableName, TNote.eNoteType.CustomerNotes);
                        if (noteId < 1)
                            noteId = TNote.GetID(b.ID, b._databaseTableName);
                    }
                    else if (b.GetType() == typeof(TAddress))
                        noteId = TNote.GetID(b.Grouping, b._databaseTableName);
                    else
                        noteId = TNote.GetID(b.ID, b._databaseTableName);

                    if (noteId > 0)
                    {
                        TNote note = new TNote(noteId, TBase.eReadOptions.AnyButDraft);
                        s = note.Notes_PlainText;
                    }
                }
            }
            else
            {
                s = powerNote.Notes;
            }
            return s;
        }

        /// <summary>
        /// Defaults to eNoteType.Note, so a note of that type is preferred before the untyped
        /// fallback in the overload it calls.
        /// </summary>
        public static string GetNotesPlain(TBase b)
        {
            return TNote.GetNotesPlain(b, TNote.eNoteType.Note);
        }

        /// <summary>
        /// Returns the markdown-formatted text of the note of the given type, looked up by the
        /// record's ID, or an empty string when none is found.
        /// </summary>
        internal static string GetFormattedNotes(TBase baseobject, TNote.eNoteType noteType)
        {
            string s = "";

            int noteId = TNote.GetID(baseobject.ID, baseobject._databaseTableName, noteType);
            if (noteId > 0)
            {
                TNote note = new TNote(noteId, TBase.eReadOptions.Any_USE_WITH_CARE);
                s = note.Notes_Formatted;
            }
            return s;
        }

        /// <summary>
        /// Mirrors GetNotes(TBase) step for step, including the quote, company and job cases, but
        /// returns Notes_Formatted from either the wrapper or the stored note.
        /// </summary>
        internal static string GetFormattedNotes(TBase baseobject)
        {
            string formattedNote = "";

            //don't want to print the notes from the opportunity onto the quote!
            TPowerNoteWrapper powerNote = new Garrora.Notes.TPowerNoteWrapper(baseobject, baseobject.GetNotesPropertyValue(), false, Settings.General.UseTimestampOnNotesAndDescription);
            
            if (!powerNote.HasNotes || baseobject.GetType() == typeof(TQuote))
            {
                int noteId = 0;
                if (baseobject.GetType() == typeof(TCompany) || baseobject.GetType() == typeof(TOwnerCompany))
                {
                    noteId = TNote.GetID(baseobject.ID, baseobject._databaseTableName, TNote.eNoteType.CustomerNotes);
                    if (noteId < 1)
                        noteId = TNote.GetID(baseobject.ID, baseobject._databaseTableName);
                }
                else if (baseobject.GetType() == typeof(TAddress))
                    noteId = TNote.GetID(baseobject.Grouping, baseobject._databaseTableName);
                else if (baseobject.GetType() == typeof(TJob) && Settings.General.UseTimestampOnNotesAndDescription)
                    noteId = 0;
                else
                    noteId = TNote.GetID(baseobject.ID, baseobject._databaseTableName);
                

                if (noteId > 0)
                {
                    TNote note = new Garrora.Data.TNote(noteId, TBase.eReadOptions.Any_USE_WITH_CARE);
                    formattedNote = note.Notes_Formatted;
                }
            }
            else
            {
                formattedNote = powerNote.Notes_Formatted;
            }
            return formattedNote;
        }


        /// <summary>
        /// Does nothing when both texts are null or empty, so an existing note is never cleared
        /// through this method. The note is looked up without a type, so a note of any type
        /// matching the record can be reused.
        /// </summary>
        public static void SetNotes(TBase b, string notes, string notes_formatted, bool isDemo)
        {
            if (((notes != null) && (notes != "")) || !string.IsNullOrEmpty(notes_formatted))
            {
                //TAddress cannot be referenced by ID as the ID changes once you save any changes. Have to have special case for Address
                int noteId;
                if (b._databaseTableName == TAddress.DatabaseTableName)
                    noteId = TNote.GetID(b.Grouping, b._databaseTableName);
                else
                    noteId = TNote.GetID(b.ID, b._databaseTableName);

                TNote note;
                if (noteId > 0)
                {
                    note = new TNote(noteId, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                else
                {
                    // A new note gets Add() before its owner is set; ForeignObject then records
                    // the table and the ID or grouping that GetID searches by.
                    note = new TNote();
                    note.Add();
                    note.ForeignObject = b;
                }
                note.IsDemo = isDemo;
                // Notes is set before Notes_Formatted so that, when formatted text is given, its
                // markdown plain text is the one saved; Update then writes the columns through
                // UpdateSpecific.
                note.Notes = notes;
                note.Notes_Formatted = notes_formatted;
                note.Update();
            }
        }



        /// <summary>
        /// Like the untyped overload, this looks up addresses by grouping. It also
        /// stamps the note type on new and existing notes.
        /// </summary>
        public static void SetNotes(TBase b, string notes, string formattedNotes, bool isDemo, TNote.eNoteType noteType)
        {
            if (((notes != null) && (notes != "")) || !string.IsNullOrEmpty(formattedNotes))
            {
                int noteId = TNote.GetID(ForeignIDOrGrouping(b), b._databaseTableName, noteType);

                TNote note;
                if (noteId > 0)
                {
                    note = new TNote(noteId, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                else
                {
                    note = new TNote();
                    note.Add();
                    note.ForeignObject = b;
                }
                // The type is also applied to a newly created note, so it is saved with the type
                // it was looked up by and later typed lookups find it.
                note.NoteType = noteType;
                note.IsDemo = isDemo;
                note.Notes = notes;
                note.Notes_Formatted = formattedNotes;
                note.Update();
            }
        }

        /// <summary>
        /// The key a note stores for its record: an address's grouping, any other record's ID.
        /// </summary>
        private static int ForeignIDOrGrouping(TBase b)
        {
            return b is TAddress ? b.Grouping : b.ID;
        }

        public static int GetID(int foreignIDorGrouping, string foreignTable)
        {
            String sqlText;
            // Addresses match on foreignGrouping and sort by descending id, so the newest of
            // several notes is the first value; other tables match on foreignID. No row gives a
            // null first value, which GetValueOrDefault turns into 0, the not-found result callers
            // test with > 0.
            if (foreignTable == TAddress.DatabaseTableName)  //special case for address
                sqlText = "select id from {0} where foreignGrouping = {1} and foreigntable = '{2}' {!dad} order by id desc";
            else
                sqlText = "select id from {0} where foreignID = {1} and foreigntable = '{2}' {!dad}";

            sqlText = Sql.Format(sqlText, TNote.DatabaseTableName, foreignIDorGrouping, foreignTable);
            return Sql.ExecuteGetFirstValue(sqlText).GetValueOrDefault();

        }

        /// <summary>
        /// Same as the two-argument overload with an extra filter on the NoteType column, compared
        /// against the enum's int value.
        /// </summary>
        public static int GetID(int foreignIDorGrouping, string foreignTable, eNoteType noteType)
        {
            String sqlText;
            if (foreignTable == TAddress.DatabaseTableName)  //special case for address
                sqlText = "select id from {0} where foreignGrouping = {1} and foreigntable = '{2}' and notetype={3} {!dad} order by id desc";
            else
                sqlText = "select id from {0} where foreignID = {1} and foreigntable = '{2}' and notetype={3} {!dad}";

            sqlText = Sql.Format(sqlText, TNote.DatabaseTableName, foreignIDorGrouping, foreignTable, (int)noteType);
            return Sql.ExecuteGetFirstValue(sqlText).GetValueOrDefault();

        }
        /// <summary>
        /// Same lookup filtered on the PropertyName column, so a note can be found per property
        /// name of the record.
        /// </summary>
        public static int GetID(int foreignIDorGrouping, string foreignTable, string propertyName)
        {
            String sqlText;
            if (foreignTable == TAddress.DatabaseTableName)  //special case for address
                sqlText = "select id from {0} where foreignGrouping = {1} and foreigntable = '{2}' and PropertyName='{3}' {!dad} order by id desc";
            else
                sqlText = "select id from {0} where foreignID = {1} and foreigntable = '{2}' and PropertyName='{3}' {!dad}";

            sqlText = Sql.Format(sqlText, TNote.DatabaseTableName, foreignIDorGrouping, foreignTable, propertyName);
            return Sql.ExecuteGetFirstValue(sqlText).GetValueOrDefault();

        }

        /// <summary>
        /// Returns queued notes attached to either the queued record or the original one, matching
        /// on grouping for addresses and on ID otherwise. When originatorGUID is non-empty, only
        /// notes whose OriginatorDBGUID equals it are kept.
        /// </summary>
        public static List<TNote> GetListQueued(int QueuedRecordID, int OriginalRecordID, string foreignTable, string originatorGUID)
        {
            String sqlText;
            if (foreignTable == TAddress.DatabaseTableName)  //special case for address
            {
                if (string.IsNullOrEmpty(originatorGUID))
                    sqlText = Sql.Format("select * from {0} where (foreignGrouping = {1} OR foreignGrouping = {2}) and Queued = {true} AND foreigntable = '{3}' {!deleted} {!draft} {!archived}", TNote.DatabaseTableName, QueuedRecordID, OriginalRecordID, foreignTable);
                else
                    sqlText = Sql.Format("select * from {0} where (foreignGrouping = {1} OR foreignGrouping = {2}) and Queued = {true} AND foreigntable = '{3}' AND OriginatorDBGUID = '{4}' {!deleted} {!draft} {!archived}", TNote.DatabaseTableName, QueuedRecordID, OriginalRecordID, foreignTable, originatorGUID);

            }
            else
            {
                if (string.IsNullOrEmpty(originatorGUID))
                    sqlText = Sql.Format("select * from {0} where (foreignID = {1} OR foreignID = {2}) and Queued = {true} AND foreigntable = '{3}'  {!deleted} {!draft} {!archived}", TNote.DatabaseTableName, QueuedRecordID, OriginalRecordID, foreignTable);
                else
                    sqlText = Sql.Format("select * from {0} where (foreignID = {1} OR foreignID = {2}) and Queued = {true} AND foreigntable = '{3}'  AND OriginatorDBGUID = '{4}' {!deleted} {!draft} {!archived}", TNote.DatabaseTableName, QueuedRecordID, OriginalRecordID, foreignTable, originatorGUID);
            }

            return TNote.GetListSQL(sqlText);
        }

        /// <summary>
        /// Every note row, subject to the same {!dad} token the other queries use.
        /// </summary>
        public static List<TNote> GetList()
        {
            return TNote.GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", TNote.DatabaseTableName));
        }

        public static List<TNote> GetList(TBase baseObject)
        {
            string sqlText;
            // Address notes are looked up by grouping, so the value passed in is Grouping,
            // not baseObject.ID.
            if (baseObject is TAddress)  //special case for address
                sqlText = "select * from {0} where foreignGrouping = {1} and foreigntable = '{2}' {!dad}";
            else
                sqlText = "select * from {0} where foreignID = {1} and foreigntable = '{2}' {!dad}";

            sqlText = Sql.Format(sqlText, TNote.DatabaseTableName, ForeignIDOrGrouping(baseObject), baseObject._databaseTableName);
            return TNote.GetListSQL(sqlText);
        }

        /// <summary>
        /// Like GetList(TBase), narrowed to notes whose PropertyName equals Property.
        /// </summary>
        public static List<TNote> GetList(TBase baseObject, string Property)
        {
            string sqlText;
            if (baseObject is TAddress)  //special case for address
                sqlText = "select * from {0} where foreignGrouping = {1} and foreigntable = '{2}' and PropertyName = '{3}' {!dad}";
            else
                sqlText = "select * from {0} where foreignID = {1} and foreigntable = '{2}' and PropertyName = '{3}' {!dad}";

            sqlText = Sql.Format(sqlText, TNote.DatabaseTableName, ForeignIDOrGrouping(baseObject), baseObject._databaseTableName, Property);
            return TNote.GetListSQL(sqlText);
        }

        /// <summary>
        /// A raw query built with string.Format and no filter tokens, unlike GetList(), so it
        /// returns every row of the Note table.
        /// </summary>
        public static List<TNote> GetAllNotes()
        {
            return TNote.GetListSQL(string.Format("select * from Note"));
        }

        /// <summary>
        /// Runs the query and builds one TNote per row through LoadData; a null reader gives an
        /// empty list, and GetListEnd in the finally block is called even if loading a row throws.
        /// </summary>
        public static List<TNote> GetListSQL(string sqlText)
        {
            TNote note = new TNote();
            List<TNote> notes = new List<TNote>();
            DbContainer connpack = new DbContainer();

            //maximum number of items to retrieve, -1 means no limit
            int maxListCountDev = -1;
            try
            {
                connpack = GetListStart(sqlText, null);

                if (connpack.dataReader == null)
                    return notes;

                int count = 0;
                while (connpack.dataReader.Read())
                {
                    count++;

                    note = new TNote();
                    note.LoadData(connpack.dataReader, false);

                    notes.Add(note);
                    // With maxListCountDev at -1 this check never fires and every row is read; a
                    // positive value N would stop the loop after N rows.
                    if (maxListCountDev >= 0)
                    {
                        if (count >= maxListCountDev)
                            break;
                    }
                }

            }
            finally
            {
                GetListEnd(connpack);
            }

            return notes;
        }

        public override string ToString()
        {
            return "Note";
        }

        protected override eDeleteMethod DeleteMethod()
        {
            //deletes need to be archived forever as may break constraints if object does not exist but notes are linked to it.
            return eDeleteMethod.Archive;
        }

        // update method only updates things if the object has changed
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int tmpVersionNumber = this.VersionNumber;

            // Nothing is written unless a property changed or a draft is being saved. The values
            // come through the public getters, so reading Notes and Notes_PlainText here can run
            // their conversions and their own immediate updates before DoUpdate.
            if (this.SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("ForeignID", this.ForeignID));
                columns.Add(new columnInfo("ForeignGrouping", this.ForeignGrouping));
                columns.Add(new columnInfo("ForeignTable", this.ForeignTable));
                columns.Add(new columnInfo("Notes_HTML", this.Notes));
                columns.Add(new columnInfo("Notes_PlainText", this.Notes_PlainText));
                columns.Add(new columnInfo("Notes_Formatted", this.Notes_Formatted));
                columns.Add(new columnInfo("PropertyName", this.Property));
                columns.Add(new columnInfo("NoteType", this.NoteType));
                columns.Add(new columnInfo("Title", this.Title));

                // DoUpdate returns the ID and updates the version number through the ref argument,
                // and both are stored back on the note.
                this.ID = this.DoUpdate(columns, ref tmpVersionNumber, isDraft);
                this.VersionNumber = tmpVersionNumber;
            }

        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are set directly, skipping the setters, so loading records no change and
                // does not recompute plain text from HTML or markdown.
                this._ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                this._ForeignGrouping = AssignValue(_ForeignGrouping, dr["ForeignGrouping"]);
                this._ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                this._Property = AssignValue(_Property, dr["PropertyName"]);
                this._Notes = AssignValue(_Notes, dr["Notes_HTML"]);
                this._Notes_PlainText = AssignValue(_Notes_PlainText, dr["Notes_PlainText"]);
                this._Notes_Formatted = AssignValue(_Notes_Formatted, dr["Notes_Formatted"]);
                // The enum passes through AssignValue as an int and is cast back, so a stored
                // number with no member still loads as that raw value.
                this._NoteType = (eNoteType)AssignValue((int)_NoteType, dr["NoteType"]);
                this._Title = AssignValue(_Title, dr["Title"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column raises IndexOutOfRangeException, which goes to
                // MissingColumnError; fields read before the missing column keep their loaded
                // values.
                MissingColumnError(DatabaseTableName, ex.Message);
            }

        }
    }

}
