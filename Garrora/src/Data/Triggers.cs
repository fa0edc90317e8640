/*
 * Creates or drops audit triggers on SQL Server databases, picked by connection spec name.
 * CreateTriggers and DropTriggers route by eTriggerType to allTriggers, TableTriggers or
 * DatabaseTriggers; each of these returns early unless the database is SQL Server. Per-table
 * triggers are found by walking TConst.ObjectMetadata, and each nested trigger class fills its
 * T-SQL template with a trigger name made by formatting its metadata DatabaseTable value. The
 * AuditSQL table must exist before any trigger fires, so allTriggers builds it first when
 * creating.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data
	{
	public class Triggers
		{
		/// <summary>
		/// Scope of the work: TableAndDatabase does both, Table does only the per-table update and
		/// delete triggers, Database does only the one database-wide DROP_TABLE trigger.
		/// </summary>
		public enum eTriggerType
			{
			TableAndDatabase,
			Table,
			Database
			}

		private enum eTriggerProcess
			{
			Create,
			Drop
			}

		/// <summary>
		/// A typeToCreate value outside the three named members matches no case and does nothing.
		/// </summary>
		public static void CreateTriggers(string connectionSpec, eTriggerType typeToCreate)
			{
			switch (typeToCreate)
				{
				case eTriggerType.TableAndDatabase:
					allTriggers(connectionSpec, eTriggerProcess.Create);
					break;

				case eTriggerType.Table:
					TableTriggers(connectionSpec, eTriggerProcess.Create);
					break;

				case eTriggerType.Database:
					DatabaseTriggers(connectionSpec, eTriggerProcess.Create);
					break;
				}
			}

		public static void DropTriggers(string connectionSpec, eTriggerType typeToDrop)
			{
			switch (typeToDrop)
				{
				case eTriggerType.TableAndDatabase:
					allTriggers(connectionSpec, eTriggerProcess.Drop);
					break;

				case eTriggerType.Table:
					TableTriggers(connectionSpec, eTriggerProcess.Drop);
					break;

				case eTriggerType.Database:
					DatabaseTriggers(connectionSpec, eTriggerProcess.Drop);
					break;
				}
			}

		/// <summary>
		/// On SQL Server runs the database-level step first and then the per-table step, for both
		/// Create and Drop.
		/// </summary>
		static void allTriggers(string connectionSpec, eTriggerProcess process)
			{
			var ci = TContext.FindByConnectionSpecName(connectionSpec);

			// Only SqlServer triggers currently supported.
			if (ci.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
				return;

			// No Audit table - no triggers.
			if (process == eTriggerProcess.Create && !Sql.TableExists(TContext.FindByConnectionSpecName(connectionSpec), Data.TAuditSQL.DatabaseTableName))
				{
				// Build the Audit table even though Triggers are off.
				var auditOb = new Garrora.Data.SchemaManagement.Schemas.Definitions.Audit();
				// If the audit table is missing it is built here, then checked again; if it still
				// does not exist no triggers are created, since every trigger inserts into
				// AuditSQL.
				auditOb.Create(connectionSpec, Core.eMajorFlavour.Garrora4Upgrade, true);

				if (!Sql.TableExists(ci, Data.TAuditSQL.DatabaseTableName))
					return;
				}

			DatabaseTriggers(connectionSpec, process);
			TableTriggers(connectionSpec, process);
			}

		/// <summary>
		/// Only metadata types whose direct base type is TBase are handled; TTEMPLATE and the audit
		/// table type TAuditSQL are skipped.
		/// </summary>
		static void TableTriggers(string connectionSpec, eTriggerProcess process)
			{
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
				return;

			foreach (KeyValuePair<Type, TConst.ObjectDescription> kv in TConst.ObjectMetadata)
				{
				if (kv.Key.BaseType == typeof(Data.TBase) && kv.Key != typeof(Data.TTEMPLATE) && kv.Key != typeof(Data.TAuditSQL))
					{
					// Create or Drop
					switch (process)
						{
						case eTriggerProcess.Create:
							// Types whose table is not in the database are skipped on Create, but
							// Drop is tried for every type because both Drop methods check that
							// the trigger exists first.
							if (!Sql.TableExists(TContext.FindByConnectionSpecName(connectionSpec), kv.Value.DatabaseTable))
								continue;

							// SQLTriggersToCreate picks the triggers: Both makes the delete and
							// the update trigger, Delete or Update makes just that one.
							if (kv.Value.SQLTriggersToCreate == TConst.eSQLTriggerCreation.Both ||
								kv.Value.SQLTriggersToCreate == TConst.eSQLTriggerCreation.Delete)
								Data.Triggers.TriggerAuditSQLDeletes.Create(connectionSpec, kv.Value.DatabaseTable);

							if (kv.Value.SQLTriggersToCreate == TConst.eSQLTriggerCreation.Both ||
								kv.Value.SQLTriggersToCreate == TConst.eSQLTriggerCreation.Update)
								Data.Triggers.TriggerAuditSQLUpdates.Create(connectionSpec, kv.Value.DatabaseTable);

							break;
						case eTriggerProcess.Drop:
							Data.Triggers.TriggerAuditSQLDeletes.Drop(connectionSpec, kv.Value.DatabaseTable);
							Data.Triggers.TriggerAuditSQLUpdates.Drop(connectionSpec, kv.Value.DatabaseTable);
							break;
						}
					}
				}
			}

		/// <summary>
		/// Handles only the database-scoped DROP_TABLE trigger, which is not tied to any table.
		/// </summary>
		static void DatabaseTriggers(string connectionSpec, eTriggerProcess process)
			{
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
				return;

			// Create or Drop  
			switch (process)
				{
				case eTriggerProcess.Create:
					Data.Triggers.TriggerAuditSQLDrops.Create(connectionSpec);
					break;
				case eTriggerProcess.Drop:
					Data.Triggers.TriggerAuditSQLDrops.Drop(connectionSpec);
					break;
				}
			}

		public class TriggerAuditSQLDeletes
			{
			/// <summary>
			/// Read once from ObjectMetadata when the class is first used; if the type has no
			/// metadata entry, the lookup throws while the class is being initialised. The value is
			/// used as a format template with the bare table name in place of {0}.
			/// </summary>
			public static string DatabaseTableName = TConst.ObjectMetadata[typeof(Data.Triggers.TriggerAuditSQLDeletes)].DatabaseTable;

			/* =============================================
				Purpose:	Audit record when an object is deleted.
				Must record __Draft, since deletes occur for draft objects, on Undo -> Commit.
			    =============================================*/

			public static void Create(string connectionSpec, string TriggerOnTable)
				{
				if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
					{
					string sql = "";
					// For each deleted row with __Draft = 0 one AuditSQL row is written in a
					// single set-based insert. When __KeyGUID starts with 'MSG:' the description
					// is the text after that prefix up to '<!--'; for example 'MSG:Removed by
					// user<!--x' gives 'Removed by user'. Any other value gets a fixed message.
					sql += @"

                            create trigger {0}
                            on [{1}] 
                            for delete
                            as

                            -- Version 4.  JQD 22/08/2013

                            set nocount on;

                            -- One set-based insert, so each deleted row is audited on its own
                            -- __Draft flag and its own delete message.
                                INSERT INTO AuditSQL
                                    ([Action], [Table], TableID, [User], Machine, DateAdded, [Description])
                                
                                SELECT
                                    [Action] = 'Deleted from table', 
                                    [Table] = '[{1}]', 
                                    TableID = ID, 
                                    [User] = SUSER_NAME(), 
                                    Machine = HOST_NAME(), 
                                    DateAdded = getdate(), 
                                    [Description] = case when LEFT(__KeyGUID, 4) = 'MSG:'
                                        then LEFT (RIGHT(__KeyGUID,LEN(__KeyGUID)-4), CHARINDEX('<!--',RIGHT(__KeyGUID,LEN(__KeyGUID)-4))-1)
                                        else 'No additional infomation (outside of Garrora?)' end

                                FROM
                                    DELETED

                                WHERE
                                    __Draft = 0

                    ";
					// A table name of "UNDEFINED" makes no trigger.
					if (TriggerOnTable != "UNDEFINED")
						{
						// Brackets are removed because the template already wraps {1} in brackets
						// and the trigger name must be built from the bare name.
						TriggerOnTable = TriggerOnTable.Replace("[", "").Replace("]", "");
						var trigName = string.Format(DatabaseTableName, TriggerOnTable);

						// CREATE TRIGGER fails if the name is already in use, so an existing
						// trigger is dropped before the new one is made.
						if (Sql.TriggerExists(trigName))
							Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), string.Format("drop trigger {0}", trigName));

						sql = string.Format(sql, trigName, TriggerOnTable);
						Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql);
						}
					}
				}

			/// <summary>
			/// Does nothing unless the trigger exists, so it can be called for tables that never
			/// got one.
			/// </summary>
			public static void Drop(string connectionSpec, string TriggerOnTable)
				{
				string sql = @"drop trigger {0}";

				if (TriggerOnTable != "UNDEFINED")
					{
					TriggerOnTable = TriggerOnTable.Replace("[", "").Replace("]", "");
					var trigName = string.Format(DatabaseTableName, TriggerOnTable);

					if (Sql.TriggerExists(trigName))
						{
						sql = string.Format(sql, trigName);
						Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql, false);
						}
					}
				}
			}

		public class TriggerAuditSQLUpdates
			{
			public static string DatabaseTableName = TConst.ObjectMetadata[typeof(Data.Triggers.TriggerAuditSQLUpdates)].DatabaseTable;

			/* =============================================
				Purpose:	Audit record when an object is marked as deleted without a __KeyGUID.
				=============================================*/

			public static void Create(string connectionSpec, string TriggerOnTable)
				{
				if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
					{
					string sql = "";
					// Fires on every update but only logs rows in INSERTED whose Archived or
					// Deleted is 1 while __KeyGUID is NULL, that is rows flagged without the key
					// value the delete trigger reads its message from.
					sql += @"
                            create trigger {0}
                            on [{1}] 
                            for update
                            as

                            -- Version 4.  JQD 22/08/2013

                            set nocount on;

                            INSERT INTO AuditSQL
                                ([Action], [Table], TableID, [User], Machine, DateAdded, [Description])
                                
                            SELECT
                                [Action] = 'Marked as Deleted Incorrectly', 
                                [Table] = '[{1}]', 
                                TableID = ID, 
                                [User] = SUSER_NAME(), 
                                Machine = HOST_NAME(), 
                                DateAdded = getdate(), 
                                [Description] = 'Marked as DELETED with NULL __KeyGUID'

                            FROM
                                INSERTED

                            WHERE
                                (Archived=1 OR Deleted=1)
                                AND __KeyGUID IS NULL;

                        ";

					// Same naming and replace-on-create steps as the delete trigger: skip
					// "UNDEFINED", strip brackets, drop any existing trigger, then create.
					if (TriggerOnTable != "UNDEFINED")
						{
						TriggerOnTable = TriggerOnTable.Replace("[", "").Replace("]", "");
						var trigName = string.Format(DatabaseTableName, TriggerOnTable);

						if (Sql.TriggerExists(trigName))
							Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), string.Format("drop trigger {0}", trigName));

						sql = string.Format(sql, trigName, TriggerOnTable);
						Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql);
						}
					}
				}

			/// <summary>
			/// Removes only the update trigger; the delete trigger on the same table is dropped by
			/// its own class.
			/// </summary>
			public static void Drop(string connectionSpec, string TriggerOnTable)
				{
				string sql = @"drop trigger {0}";

				if (TriggerOnTable != "UNDEFINED")
					{
					TriggerOnTable = TriggerOnTable.Replace("[", "").Replace("]", "");
					var trigName = string.Format(DatabaseTableName, TriggerOnTable);

					if (Sql.TriggerExists(trigName))
						{
						sql = string.Format(sql, trigName);
						Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql, false);
						}
					}
				}
			}

		public class TriggerAuditSQLDrops
			{
			public static string DatabaseTableName = TConst.ObjectMetadata[typeof(Data.Triggers.TriggerAuditSQLDrops)].DatabaseTable;

			/* =============================================
				Purpose:	Records dropped tables in the audit table.
				=============================================*/

			public static void Create(string connectionSpec)
				{
				if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
					{
					string sql = "";
					// On every DROP TABLE in the database, EVENTDATA gives the command text, and
					// removing 'drop table ' from it leaves the table name. Names containing
					// 'Tmp_Y' are not logged; for example 'drop table Orders' is logged with table
					// 'Orders'.
					sql += @"
                        create trigger {0}
                        on Database
                        for DROP_TABLE
                        as

                        -- Version 2.  JQD 05/02/2016

                        set nocount on;

                        declare @SQLCommand varchar(100)
                        declare @tableName varchar(100)

                        select @SQLCommand = EVENTDATA().value('(/EVENT_INSTANCE/TSQLCommand/CommandText)[1]','nvarchar(max)')
                        select @tableName = replace(@SQLCommand, 'drop table ', '')

                        if (@tableName not like '%Tmp_Y%')
                            insert into AuditSQL ([Action], [Table], [User], [Machine], [DateAdded], [Description]) 
	                            values ('Drop table', @tableName, SUSER_NAME(), HOST_NAME(), GetDate(), @SQLCommand)

                        ";

					// The database trigger is dropped with no existence check before it is created
					// again, so calling Create twice replaces the trigger rather than making a
					// second one.
					Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), string.Format(@"drop trigger {0} on database ", DatabaseTableName), false);

					sql = string.Format(sql, DatabaseTableName);
					Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql);
					}
				}

			/// <summary>
			/// Unlike the per-table Drop methods, this runs the drop without first checking that
			/// the trigger exists.
			/// </summary>
			public static void Drop(string connectionSpec)
				{
				string sql = @"drop trigger {0} on database";

				sql = string.Format(sql, DatabaseTableName);
				Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql, false);
				}
			}

		}
	}
