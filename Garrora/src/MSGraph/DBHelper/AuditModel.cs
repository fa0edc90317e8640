/*
 * Maps one row of the Audit table onto properties and changes or deletes that row by its ID.
 * UpdateAuditDetails and Delete both need an ID above zero, which LoadData supplies. AddMessage
 * gathers lines and keeps the highest level seen. WriteMessages then joins those lines into one
 * description and writes it with that level through UpdateAuditDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using Garrora.Data;
using Core.Exceptions;
using static Garrora.TConst;

namespace Garrora.MSGraph.DBHelper {
    public class AuditModel : ModelBase {
        #region PROPERTIES

        public string Message { get; set; }

        public eAuditLevel Level { get; set; }

        public string Location { get; set; }

        public string Application { get; set; }

        public string ApplicationVersion { get; set; }
        public string CoreVersion { get; set; }

        public string MachineName { get; set; }

        public string IP { get; set; }

        // blank if not applicable
        public string Table { get; set; }

        public string Object { get; set; }

        // the session ID from context, blank if not applicable
        public string SessionID { get; set; }

        public string Description { get; set; }

        public int TableID { get; set; }

        public DateTime LocalDateTime { get; set; }

        public bool Anonymised { get; set; }

        public DateTime? AnonymisedDate { get; set; }

        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }

        #endregion PROPERTIES
        #region PRIVATE FIELDS

        /// <summary>
        /// Lines collected by AddMessage; nothing is written until WriteMessages is called.
        /// </summary>
        private List<string> _auditMessages = new List<string>();
        /// <summary>
        /// The level WriteMessages records. It starts at Information and only rises, so an empty
        /// batch is written as Information with an empty description.
        /// </summary>
        private eAuditLevel _auditLevel = eAuditLevel.Information;

        #endregion PRIVATE FIELDS

        public override void LoadData(DbDataReader dr) {
            base.LoadData(dr);
            Message = AssignValue(Message, dr["Message"]);
            string longInLevel = "";
            // The Level column is read as text and mapped to the enum below.
            longInLevel = AssignValue(longInLevel, dr["Level"]);
            try {
                // Parsing ignores case, so the stored text need not match the member's case. A
                // name matching no member, or the empty text a null column yields, raises
                // ArgumentException and is stored as Unknown.
                Level = (eAuditLevel)Enum.Parse(typeof(eAuditLevel), longInLevel, true);
            } catch(ArgumentException) {
                Level = eAuditLevel.Unknown;
            }
            Location = AssignValue(Location, dr["Location"]);
            Application = AssignValue(Application, dr["Application"]);
            ApplicationVersion = AssignValue(ApplicationVersion, dr["ApplicationVersion"]);
            CoreVersion = AssignValue(CoreVersion, dr["CoreVersion"]);
            MachineName = AssignValue(MachineName, dr["MachineName"]);
            IP = AssignValue(IP, dr["IP"]);
            Table = AssignValue(Table, dr["Table"]);
            Object = AssignValue(Object, dr["Object"]);
            SessionID = AssignValue(SessionID, dr["SessionID"]);
            Description = AssignValue(Description, dr["Description"]);
            TableID = AssignValue(TableID, dr["TableID"]);
            LocalDateTime = AssignValue(LocalDateTime, dr["LocalDateTime"]);
            Anonymised = AssignValue(Anonymised, dr["Anonymised"]);
            AnonymisedDate = AssignValue(AnonymisedDate, dr["AnonymisedDate"]);
            Data1 = AssignValue(Data1, dr["Data1"]);
            Data2 = AssignValue(Data2, dr["Data2"]);
            Data3 = AssignValue(Data3, dr["Data3"]);
        }

        public void UpdateAuditDetails(TContext.TContextInfo contextInfo, eAuditLevel level, string description) {
            // store in database

            // prepare description, truncate if needs be, because key value in this case cannot exceed 200 char.
            // a separate description field would have seemed a better approach
            string desc;
            // Only the first 200 characters are kept, so a 244-character text loses its last 44. A
            // null description throws here, before the ID check.
            if(description.Length > 200) {
                desc = description.Substring(0, 200);
            } else {
                desc = description;
            }

            // A model that was never loaded and never given an ID stops here.
            if(ID <= 0) {
                throw new InvalidOperationException("Cannot update audit as loaded ID is not > 0");
            }

            // DateModified takes the local clock time and ModifiedUserID the context's user, so
            // each update also stamps who changed the row and when.
            string sql = Sql.Format(contextInfo.DbConfig, "UPDATE [Audit] SET [Level]='{0}', [Description]='{1}', [DateModified]='{2}', [ModifiedUserID]={3} WHERE [ID]={4}",
                level.ToString(), desc, DateTime.Now, contextInfo.UserInfo.UserID, ID);

            sql = Sql.SqlServer.AddIsolationLevel(contextInfo.DbConfig, sql);
            Sql.Execute(sql);
        }
        public void Delete(TContext.TContextInfo contextInfo) {
            if(ID <= 0) {
                throw new InvalidOperationException("Cannot delete audit as loaded ID is not > 0");
            }
            string sql = Sql.Format(contextInfo, "DELETE [Audit] WHERE [ID]={0}", ID);
            sql = Sql.SqlServer.AddIsolationLevel(contextInfo.DbConfig, sql);
            Sql.Execute(sql);
        }

        /// <summary>
        /// Compares underlying enum values and keeps the greater, so the batch is written at its
        /// highest level whatever order the messages arrive in.
        /// </summary>
        public void AddMessage(string msg, eAuditLevel level) {
            _auditMessages.Add(msg);
            if(level > _auditLevel) {
                _auditLevel = level;
            }
        }

        public void WriteMessages(TContext.TContextInfo contextsInfo) {
            // Messages are joined with CRLF, so three 80-character messages make 244 characters,
            // which UpdateAuditDetails cuts to 200.
            string msg = string.Join("\r\n", _auditMessages);
            UpdateAuditDetails(contextsInfo, _auditLevel, msg);
        }

        /// <summary>
        /// Returns the accumulated level without writing or clearing anything.
        /// </summary>
        public eAuditLevel LevelToWrite() {
            return _auditLevel;
        }


    }
}
