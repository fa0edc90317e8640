/*
 * Describes one index or constraint that the database lacks and creates it when RunAction is
 * called. Whether an entry is a constraint or an index depends only on whether its name starts
 * with "C_". That choice drives the messages and decides which SQL builders
 * CreateIndexOrConstraint uses. CreateIndexOrConstraint can drop the object first, and after a
 * successful create it records the newest GUID from the entry's history in a TIndexGUIDHistory
 * row.
 */
using Core;
using static Core.Db;
using Core.Exceptions;
using System;
using System.Linq;

namespace Garrora.Data.SchemaManagement
{
    public class MissingConstraintOrIndex : SchemaIssueBase
    {
        public override bool IsFixable => true;

        /// <summary>
        /// Must be set before Message, BadDatabaseActionTypeString, UserFriendlyMessage or
        /// RunAction is used, since each of them dereferences it.
        /// </summary>
        public Sql.IndexInfo IndexOrConstraint { get; set; }

        public override string BadDatabaseActionTypeString
        {
            get
            {
                return (IndexOrConstraint.Name.StartsWith("C_")) ? "Missing Constraint" : "Missing Index";
            }
        }

        public override string Message
        {
            get
            {
                if (IndexOrConstraint.Name.StartsWith("C_"))
                {
                    return "Constraint [" + IndexOrConstraint.Table + "].[" + IndexOrConstraint.Name + "] missing";
                }
                else
                {
                    return "Index [" + IndexOrConstraint.Table + "].[" + IndexOrConstraint.Name + "] is missing";
                }
            }
        }

        public override string UserFriendlyMessage
        {
            get
            {
                return "Adding index/constraint [" + IndexOrConstraint.Table + "].[" + IndexOrConstraint.Name + "]";
            }
        }

        public MissingConstraintOrIndex(String Connection) : base(Connection) { }

        internal static void CreateIndexOrConstraint(string connectionSpec, Sql.IndexInfo indexOrConstraint, bool dropFirst)
        {
            var context = TContext.FindByConnectionSpecName(connectionSpec);
        
            // Only SQLServer counts as SQL Server; any other type is passed to the index builders
            // as false.
            var isSql = (context.DbConfig.DatabaseType == eDatabaseType.SQLServer);

            // The split is on commas only, so "A, B" yields "A" and " B". The index path below
            // trims and brackets the pieces, while the constraint path passes them on as they are.
            var cols = indexOrConstraint.Columns.Split(',');

            if (indexOrConstraint.Name.StartsWith("C_"))
            {
                // A failed drop whose error is Errors.TableTrigsNotDropped is ignored so that the
                // create still runs; any other DbException propagates.
                if (dropFirst)
                {
                    try
                    {
                        Sql.Execute(context, TSQLBuild.BuildDropConstraintSql(indexOrConstraint.Name, indexOrConstraint.Table));
                    }
                    catch (DbException e)
                    {
                        if (e.Error != Errors.TableTrigsNotDropped)
                        {
                            throw;
                        }
                    }
                }

                Sql.Execute(context, TSQLBuild.BuildConstraintSQL(indexOrConstraint.Table, indexOrConstraint.Name, cols));
            }
            else
            {
                if (dropFirst)
                {
                    try
                    {
                        Sql.Execute(context, TSQLBuild.BuildDropIndexSQL(isSql, indexOrConstraint.Table, indexOrConstraint.Name));
                    }
                    catch (DbException e)
                    {
                        if (e.Error != Errors.TableTrigsNotDropped)
                        {
                            throw;
                        }
                    }
                }

                String[] cols2 = null;

                if (!string.IsNullOrEmpty(indexOrConstraint.IncludedColumns))
                {
                    cols2 = indexOrConstraint.IncludedColumns.Split(',');
                }

                // Each name is trimmed and bracketed, turning "A, B" into "[A]" and "[B]"; the
                // table name gets the same treatment below.
                for (int idx = 0; idx < cols.Length; idx++)
                {
                    cols[idx] = '[' + cols[idx].Trim() + ']';
                }

                if (cols2 != null)
                {
                    for (int idx = 0; idx < cols2.Length; idx++)
                    {
                        cols2[idx] = '[' + cols2[idx].Trim() + ']';
                    }
                }

                // Included columns are passed only when IncludedColumns is non-empty; otherwise
                // the shorter BuildIndexSQL overload is used.
                if (cols2 != null)
                {
                    Sql.Execute(context, TSQLBuild.BuildIndexSQL(isSql, '[' + indexOrConstraint.Table.Trim() + ']', indexOrConstraint.Name, cols, true, cols2), true, true, 120);
                }
                else
                {
                    Sql.Execute(context, TSQLBuild.BuildIndexSQL(isSql, '[' + indexOrConstraint.Table.Trim() + ']', indexOrConstraint.Name, cols), true, true, 120);
                }
            }

            // This point is reached only if the create did not throw, so a failed create records
            // no GUID. Only the last entry of GuidHistory is stored.
            if (indexOrConstraint.GuidHistory.Count > 0)
            {
                var guidHist = new TIndexGUIDHistory();
                guidHist.Add();
                guidHist.GUID = indexOrConstraint.GuidHistory.Last();
                // Constraints are recorded under their own name. Indexes are recorded as IX_, the
                // untrimmed table name and the index name, so table Jobs with index Status gives
                // "IX_Jobs_Status".
                if (indexOrConstraint.Name.StartsWith("C_"))
                    guidHist.IndexOrConstraintName = indexOrConstraint.Name;
                else
                    guidHist.IndexOrConstraintName = "IX_" + indexOrConstraint.Table + "_" + indexOrConstraint.Name;

                guidHist.Update();

            }
        }

        /// <summary>
        /// Creates the object without dropping it first, using the base class's Connection as the
        /// spec name. A DbException with Errors.ConstrainMultikeyPrimary is swallowed, and in that
        /// case the GUID history write is also skipped.
        /// </summary>
        public override void RunAction()
        {
            try
            {
                CreateIndexOrConstraint(Connection, IndexOrConstraint, false);
            }
            catch (DbException e)
            {
                if (e.Error != Errors.ConstrainMultikeyPrimary)
                {
                    throw;
                }
            }
        }
    }
}
