/*
 * Deletes rows flagged as drafts with a draft date more than a day old from each listed table, and
 * writes an audit entry before each delete. A Web transport skips the run. A change of the current
 * connection ends the run quietly, and any database error other than a missing permission ends the
 * whole pass.
 */
namespace Garrora
{
	public class DraftCleaner
	{
		#region Methods

		public static void Clean()
		{
			if (TContext.Current.DbConfig.TransportProtocol == Core.eTransportProtocol.Web)
			{
				return;
			}
            string oldConnectionSpec = TContext.Current.DbConfig.CurrentConnectionSpec;

			try
			{
				string[] tableList = Data.Sql.GetListOfTables(true);
				for(int i=0;i < tableList.Length;i++)
				{
					// The connection spec is checked again before each table and before each
					// delete, so nothing is removed from a database switched to mid-run.
					if(TContext.Current.DbConfig.CurrentConnectionSpec != oldConnectionSpec)
					{
                        throw new Core.Exceptions.DatabaseChanged("Database switched during draft cleaner");
                    }
					if(Data.Sql.TableExists(tableList[i]))	
					{
						// GETDATE()-1 is one day earlier in SQL Server, so drafts from the last 24
						// hours are kept.
						string sql = Data.Sql.Format("select id from {0} where [__draft] = 1 and [__draftdate] < GETDATE()-1 ",tableList[i]);
						try
						{
							int[] idList = Data.Sql.ExecuteSQLGetInts(sql);
							for(int j=0;j < idList.Length;j++)
							{
								Data.TAudit.Write(TConst.eAuditLevel.Information,TConst.AuditType.DeletedFromTable,"Deleted from database via DraftCleaner.Clean",null,tableList[i],idList[j],"","","");
								if(TContext.Current.DbConfig.CurrentConnectionSpec != oldConnectionSpec)
								{
                                    throw new Core.Exceptions.DatabaseChanged("Database switched during draft cleaner");
                                }
								Data.Sql.Execute(Data.Sql.Format("delete from {0} where id = {1} ",tableList[i],idList[j]));
							}															
						}
						catch(Core.Exceptions.DbException sqlex)
						{
							// Tables or procedures the user lacks rights to are skipped. Other
							// errors go to the outer catch, which stops the pass.
							if(sqlex.Error == Core.Db.Errors.noPermissionOnTable || sqlex.Error == Core.Db.Errors.noPermissionOnProcedure)
							{
								//forget it
							}
							else
							{
								throw sqlex;
							}
						}
                        catch (Core.Exceptions.DatabaseChanged)
                        {
                            // Ignore. This has to be mopped up elsewhere!
                            return;
                        }
                    }
				}
			}
			catch(Core.Exceptions.DbException)
			{
				// ignore it, probably not connected to a database
			}
            catch (Core.Exceptions.DatabaseChanged)
            {
                // Ignore. This has to be mopped up elsewhere!
                return;
            }
        }
		#endregion
	}
}
