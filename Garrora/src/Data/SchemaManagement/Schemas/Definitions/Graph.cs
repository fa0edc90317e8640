/*
 * Groups six table schemas, each pairing a T data class with its own column list. Only
 * IndexGUIDHistory changes index behaviour, by dropping the SQL Server base index.
 * MSGraphCalendarUpload gets the ForeignID/ForeignTable base index from its columns, and the other
 * four get the flag-only one. None overrides IsUsedBySync, GetExtraIndexes or Constraint. They sit
 * in the Definitions namespace with parameterless constructors, so SchemaCache.GetColumns creates
 * each one and keys its columns by the T class name; two schemas sharing a data type name would
 * make that dictionary Add throw.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {

    public class MSGraphAlternativeFolder : TableSchemaBase {
        public MSGraphAlternativeFolder()
            : base(typeof(TMSGraphAlternativeFolder)) {

        }

        /// <summary>
        /// Three nvarchar(500) columns and no foreign columns, so on SQL Server the base index has
        /// only the four flag columns.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[Account]", "[nvarchar](500) NULL" },
                    { "[DriveID]", "[nvarchar](500) NULL" },
                    { "[FolderID]", "[nvarchar](500) NULL" },
                };
            }
        }
    }

    public class IndexGUIDHistory : TableSchemaBase {
        public IndexGUIDHistory()
            : base(typeof(TIndexGUIDHistory)) {

        }

        /// <summary>
        /// This table is special and has no
        /// Base Indexes
        /// </summary>
        /// <returns></returns>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes() {
            // With an empty list, GetBaseIndexes finds no BASE_Index, so no Access GUID is
            // appended and no base index is built on SQL Server. Other database types still get
            // the flag-only BASE_Index, because GetBaseIndexes never calls this method for them.
            return new List<Sql.IndexInfo>();
        }

        /// <summary>
        /// IndexOrConstraintName holds up to 255 characters and GUID up to 50, which fits the
        /// 36-character GUID strings used in the index lists.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[IndexOrConstraintName]", "[nvarchar](255) NULL" },
                    { "[GUID]", "[nvarchar](50) NULL" },
                };

            }
        }

    }

    public class MSGraphCalendarUpload : TableSchemaBase {
        public MSGraphCalendarUpload()
            : base(typeof(TMSGraphCalendarUpload)) {

        }

        /// <summary>
        /// [ForeignTable] and [ForeignID] match the lowercased bracketed names
        /// GetSQLServerBaseIndexes looks for. On SQL Server, the base index is therefore keyed on
        /// ForeignID, ForeignTable and the flag columns and carries
        /// baseIndexGuids_foreign_id_table.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[Account]", "[nvarchar](500) NULL" },    
                    { "[Calendar]", "[nvarchar](500) NULL" },
                    { "[CalendarID]", "[nvarchar](500) NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[ForeignID]", "[int] NULL" },

                    { "[UploadEventID]", "[nvarchar](500) NULL" },
                    { "[UploadModified]", "[datetime] NULL" },
                    { "[UploadFlag]", "[nvarchar](20) NULL" },
                    { "[UploadChecksum]", "[nvarchar](200) NULL" },
                };
            }
        }
    }

    public class MSGraphTokenCalendar : TableSchemaBase {
        public MSGraphTokenCalendar()
            : base(typeof(TMSGraphTokenCalendar)) {

        }

        /// <summary>
        /// Six export kinds share a column pattern: a bit flag with Category, Remind, RemindMins,
        /// StatusSelf and TemplateID, plus DataFilterType and DataFilterID for every kind except
        /// Diary, which has no filter columns. The list is not grouped by kind, and this order is
        /// the column order passed to the create SQL and appended after the standard columns.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[UserID]", "[int] NULL" },
                    { "[View]", "[bit] NULL" },
                    { "[ExportVacation]", "[bit] NULL" },
                    { "[ExportVacationCategory]", "[nvarchar](500) NULL" },
                    { "[ExportDiary]", "[bit] NULL" },
                    { "[ExportDiaryCategory]", "[nvarchar](500) NULL" },
                    { "[ExportAbsent]", "[bit] NULL" },
                    { "[ExportAbsentCategory]", "[nvarchar](500) NULL" },
                    { "[ExportFurlough]", "[bit] NULL" },
                    { "[ExportFurloughCategory]", "[nvarchar](500) NULL" },
                    { "[ExportJob]", "[bit] NULL" },
                    { "[ExportJobCategory]", "[nvarchar](500) NULL" },
                    { "[ExportJobEngineerPlanning]", "[bit] NULL" },
                    { "[ExportJobEngineerPlanningCategory]", "[nvarchar](500) NULL" },
                    { "[Account]", "[nvarchar](500) NULL" },
                    { "[Calendar]", "[nvarchar](500) NULL" },
                    { "[CalendarID]", "[nvarchar](500) NULL" },
                    { "[ExportDiaryRemind]", "[int] NULL" },
                    { "[ExportDiaryRemindMins]", "[int] NULL" },
                    { "[ExportDiaryStatusSelf]", "[int] NULL" },
                    { "[ExportVacationRemind]", "[int] NULL" },
                    { "[ExportVacationRemindMins]", "[int] NULL" },
                    { "[ExportVacationStatusSelf]", "[int] NULL" },
                    { "[ExportAbsentRemind]", "[int] NULL" },
                    { "[ExportAbsentRemindMins]", "[int] NULL" },
                    { "[ExportAbsentStatusSelf]", "[int] NULL" },
                    { "[ExportFurloughRemind]", "[int] NULL" },
                    { "[ExportFurloughRemindMins]", "[int] NULL" },
                    { "[ExportFurloughStatusSelf]", "[int] NULL" },
                    { "[ExportJobRemind]", "[int] NULL" },
                    { "[ExportJobRemindMins]", "[int] NULL" },
                    { "[ExportJobStatusSelf]", "[int] NULL" },
                    { "[ExportJobEngineerPlanningRemind]", "[int] NULL" },
                    { "[ExportJobEngineerPlanningRemindMins]", "[int] NULL" },
                    { "[ExportJobEngineerPlanningStatusSelf]", "[int] NULL" },
                    { "[ExportVacationDataFilterType]", "[int] NULL" },
                    { "[ExportAbsentDataFilterType]", "[int] NULL" },
                    { "[ExportFurloughDataFilterType]", "[int] NULL" },
                    { "[ExportJobDataFilterType]", "[int] NULL" },
                    { "[ExportJobEngineerPlanningDataFilterType]", "[int] NULL" },
                    { "[ExportVacationDataFilterID]", "[int] NULL" },
                    { "[ExportAbsentDataFilterID]", "[int] NULL" },
                    { "[ExportFurloughDataFilterID]", "[int] NULL" },
                    { "[ExportJobDataFilterID]", "[int] NULL" },
                    { "[ExportJobEngineerPlanningDataFilterID]", "[int] NULL" },
                    { "[ExportDiaryTemplateID]", "[int] NULL" },
                    { "[ExportAbsentTemplateID]", "[int] NULL" },
                    { "[ExportVacationTemplateID]", "[int] NULL" },
                    { "[ExportFurloughTemplateID]", "[int] NULL" },
                    { "[ExportJobTemplateID]", "[int] NULL" },
                    { "[ExportJobEngineerPlanningTemplateID]", "[int] NULL" },
                };
            }
        }
    }
    public class MSGraphToken : TableSchemaBase {
        public MSGraphToken()
            : base(typeof(TMSGraphToken)) {

        }

        /// <summary>
        /// TokenData is varbinary(MAX), the only binary column in these schemas.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[TokenData]", "[varbinary](MAX) NULL" },
                    { "[UserID]", "[int] NULL" },
                };
            }
        }
    }

    /// <summary>
    /// Like the other five, its constructor passes a type whose name is T plus this class name, as
    /// the TableSchemaBase name check requires. A mismatch throws GarroraDeveloperException,
    /// including during SchemaCache's first fill.
    /// </summary>
    public class MSTeamsConnections : TableSchemaBase {
        public MSTeamsConnections()
            : base(typeof(TMSTeamsConnections)) {

        }

        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[Channel]", "[nvarchar](255) NULL" },
                    { "[Webhook]", "[nvarchar](MAX) NULL" },
                    { "[Enabled]", "[bit] NULL" },
                };
            }
        }
    }
}
