/*
 * Reports an existing index or constraint whose columns or included columns differ from the
 * expected definition, and fixes it by recreating it. The caller fills in IndexOrConstraint and
 * the column differences. Message turns them into text, Overridden checks the database's GUID
 * history to decide whether the issue counts as overridden, and RunAction rebuilds the index.
 */
using System.Collections.Generic;
using Garrora.Data.SchemaManagement.Schemas;
using Core.Exceptions;

namespace Garrora.Data.SchemaManagement
{
    public class BadIndexOrConstraint : SchemaIssueBase
    {
        /// <summary>
        /// GUIDs merged into the ignore list in Overridden alongside TableSchemaBase.allBaseGUIDS.
        /// </summary>
        private List<string> guidsToIgnore = new List<string>
        {
            "8fc0c107-7897-41d3-874b-62806f2fb656",
            "6f5d4da7-6744-43ef-a093-7fd02d096870"
        };

        public override bool IsFixable
        {
            get { return true; }
        }

        public Sql.IndexInfo IndexOrConstraint { get; set; }
        public int ExtraColumns { get; set; }
        public int ExtraIncludedColumns { get; set; }
        public string MissingColumns { get; set; }
        public string MissingIncludedColumns { get; set; }

        public BadIndexOrConstraint(string Connection)
            : base(Connection)
        {
        }

        public enum eBadReason
        {
            MissingColumn,                  // the specified column is missing from the index. 
            MissingIncludeColumn,           // the specified column is missing from the include list
            UnexpectedExtraColumns,         // there are extra ones
            UnexpectedExtraIncudedColumns,  // there are extra ones
        }

        public override bool Overridden
        {
            get
            {
                var guidsTtoIgnore = new List<string>();
                guidsTtoIgnore.AddRange(guidsToIgnore);
                guidsTtoIgnore.AddRange(TableSchemaBase.allBaseGUIDS);

                // History rows are keyed by a name: names starting with C_ are used as they are,
                // others become IX_{Table}_{Name}, so index Name on table Customer is looked up as
                // IX_Customer_Name. This prefix check is case sensitive.
                var baseIndexName = IndexOrConstraint.Name;
                if (!IndexOrConstraint.Name.StartsWith("C_"))
                {
                    baseIndexName = "IX_" + IndexOrConstraint.Table + "_" + IndexOrConstraint.Name;
                }
                // Single quotes in the name are doubled for the SQL literal, and rows without a
                // GUID are dropped.
                var tIndexGUIDHistory = TBase.GetList<TIndexGUIDHistory>(Sql.Format("SELECT * FROM [IndexGUIDHistory] WHERE [IndexOrConstraintName]='" + baseIndexName.Replace("'", "''") + "' {!dad}")).FindAll(o => !string.IsNullOrEmpty(o.GUID));

                if (tIndexGUIDHistory.Count == 0)
                {
                    return false;
                }

                // True when some recorded GUID is neither in the ignore list nor in the index's
                // own GuidHistory, compared case-insensitively; if every recorded GUID is known,
                // the result is false.
                if (tIndexGUIDHistory.Exists(o => !guidsTtoIgnore.Exists(z => z.ToLower() == o.GUID.ToLower()) && !IndexOrConstraint.GuidHistory.Exists(z => z.ToLower() == o.GUID.ToLower())))
                {
                    return true;
                }
                return false;
            }

        }

        public override string Message
        {
            get
            {
                var indexType = this.IndexOrConstraint.Name.ToUpper().StartsWith("C_") ? "Contstraint" : "Index";

                string columnMsg = "";
                // Missing columns take priority over the extra-column count, and the same holds
                // for included columns; e.g. Index [Orders].[Date] missing columns:Id, has extra 2
                // included columns.
                if (!string.IsNullOrEmpty(MissingColumns))
                {
                    columnMsg = " missing columns:" + MissingColumns;
                }
                else if (ExtraColumns > 0)
                {
                    columnMsg = $" has extra {ExtraColumns} columns";
                }

                string includedColumnMsg = "";
                if (!string.IsNullOrEmpty(MissingIncludedColumns))
                {
                    includedColumnMsg = ", missing included columns:" + MissingIncludedColumns;
                }
                else if (ExtraIncludedColumns > 0)
                {
                    includedColumnMsg = $", has extra {ExtraIncludedColumns} included columns";
                }

                return $"{indexType} [{IndexOrConstraint.Table}].[{IndexOrConstraint.Name}]{columnMsg}{includedColumnMsg}";
            }
        }

        public override string UserFriendlyMessage
        {
            get { return "Updating index/constraint [" + IndexOrConstraint.Table + "].[" + IndexOrConstraint.Name + "]"; }
        }

        public override string BadDatabaseActionTypeString
        {
            get { return "Bad Index"; }
        }

        public override void RunAction()
        {
            try
            {
                MissingConstraintOrIndex.CreateIndexOrConstraint(Connection, IndexOrConstraint, true);
            }
            catch (DbException dbex)
            {
                // Only a DbException with the TableAlreadyExists error is swallowed; any other is
                // rethrown.
                if (dbex.Error != Core.Db.Errors.TableAlreadyExists)
                {
                    throw;
                }
            }
        }
    }
}
