/*
 * Installs and removes a SQL Server stored procedure that defragments indexes. The procedure picks
 * each index partition that meets the thresholds, builds one ALTER INDEX command per partition and
 * runs it with EXEC. Before and after each command it writes an audit row, clipped to 190
 * characters. Create and Drop both take a connection spec name and pass the context it resolves to
 * Sql.Execute. Both use the procedure name in DatabaseTableName, which is read from the object
 * metadata once, when the type is first used. Create acts only on SQL Server; Drop has no such
 * check.
 */
using System;
using Core;

namespace Garrora.Data
{

    // User-defined Procedure - Reorganize or Rebuild Indexes
  
    public class SPIndexDefrag
    {
        /// <summary>
        /// The procedure reorganizes indexes with more than 10% fragmentation and 1000 pages, and
        /// rebuilds them at 30% or more with fill factor 80. Example: 25% gives a reorganize plus a
        /// statistics update, 45% gives a rebuild.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(SPIndexDefrag)].DatabaseTable;

        /// <summary>
        /// Builds the procedure text, puts the metadata name into it, and executes it on the
        /// connection named by connectionSpec; the context is looked up once for the type check and
        /// again for the execute.
        /// </summary>
        public static void Create(string connectionSpec)
        {
            // For any other database type the method returns without doing anything, so callers
            // get no sign that no procedure was created.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
            {
                // Format placeholder {0} is the procedure name; braces in the SQL body would need
                // doubling.
                string procText = @"
create procedure {0} 
as
begin

-- v1.1 XQZ. 6/2/18

-- If > 30% fragged, then do a rebuild, otherwise just reorganize (if > 10%)
declare @rebuild_percent float set @rebuild_percent = 30.0

declare @objectid       int
declare @indexid        int
declare @objectname     nvarchar(130) 
declare @indexname      nvarchar(130) 
declare @schemaname     nvarchar(130) 
declare @partitioncount bigint
declare @partitionnum   bigint
declare @partitions     bigint
declare @frag           float
declare @page_count     int
declare @command        nvarchar(4000)
declare @msg			nvarchar(4000)
declare @intentions     nvarchar(4000)
declare @table_var      TABLE(
			objectid     int,
			indexid      int,
			partitionnum int,
			frag         float,
			page_count   int)

-- Get list of indexes which are fragged more than 10%, with more than 1000 pages
insert into @table_var
	select [object_id] as objectid, [index_id] as indexid, [partition_number] as partitionnum, [avg_fragmentation_in_percent] as frag, [page_count] as page_count 
	from sys.dm_db_index_physical_stats (DB_ID(), NULL, NULL , NULL, 'LIMITED') 
	where [avg_fragmentation_in_percent] > 10
	and page_count > 1000
	and index_id > 0
	
declare partitions cursor for select * from @table_var
 
open partitions
 
while (1=1) begin
	fetch next from partitions into @objectid, @indexid, @partitionnum, @frag, @page_count
 
    if (@@fetch_STATUS < 0) begin
		break
	end

	-- Get the object/schema names
    select @objectname = quotename(sys.objects.[name]), @schemaname = quotename(sys.schemas.[name])
    from sys.objects with (nolock), sys.schemas with (nolock)
	where sys.schemas.[schema_id] = sys.objects.[schema_id]
	and sys.objects.[object_id] = @objectid
 
	-- Index name
    select @indexname = quotename([name])
    from sys.indexes with (nolock)
    where [object_id] = @objectid 
	and [index_id] = @indexid
 
	-- Partition count 
    select @partitioncount = count (*) 
	from sys.partitions with (nolock)
    where [object_id] = @objectid 
	and [index_id] = @indexid
 
    set @intentions = @schemaname + N'.' + @objectname + N'.' + @indexname + N': '
    set @intentions = @intentions + N' FRAGMENTATION: ' + CAST(@frag AS nvarchar) + N'% ' + N' PAGE COUNT: ' + CAST(@page_count AS nvarchar) + ' '


	-- Reorganize and update stars, or rebuild?
    if (@frag < @rebuild_percent) begin
        set @intentions = @intentions + N' OPERATION: REORGANIZE. ' 
		set @command = N'ALTER INDEX ' + @indexname +
            N' ON ' + @schemaname + N'.' + @objectname +
            N' REORGANIZE'
    end else begin
        set @intentions = @intentions + N' OPERATION: REBUILD. '
        set @command = N'ALTER INDEX ' + @indexname +
            N' ON ' + @schemaname + N'.' +     @objectname +
            N' REBUILD'
    end

    if (@partitioncount > 1) begin
        set @intentions = @intentions + N' PARTITION: ' + CAST(@partitionnum AS nvarchar(10)) 
		set @command = @command + N' PARTITION=' + cast(@partitionnum AS nvarchar(10))
    end

    if (@frag >= @rebuild_percent) begin
	-- 80 is good for fillfactor
        set @intentions = @intentions + N' FILL FACTOR: 80'
        set @command = @command + N' with (FILLFACTOR = 80)'
    end else begin
        set @command = @command + N'; UPDATE STATISTICS ' + @schemaname + N'.' + @objectname + 
            N' ' + @indexname + ';'
    end

    insert into audit ([Message], [Level], [Location], [MachineName], [Application], [Description],
        [DateAdded], [DateModified], AddedUserID, ModifiedUserID, Archived, Deleted, Demo, VersionNumber, CurrentVersion, SyncGUID, SyncVersionGUID)
        values ('General', 'Information', 'SQL', HOST_NAME(), 'Garrora Service', left(@intentions, 190),
        GetDate(), GetDate(), 0, 0, 0, 0, 0, 1, 1, newID(), newID())

	EXEC (@command)

    insert into audit ([Message], [Level], [Location], [MachineName], [Application], [Description],
        [DateAdded], [DateModified], AddedUserID, ModifiedUserID, Archived, Deleted, Demo, VersionNumber, CurrentVersion, SyncGUID, SyncVersionGUID)
        values ('General', 'Information', 'SQL', HOST_NAME(), 'Garrora Service', left('Done: '+@command, 190),
        GetDate(), GetDate(), 0, 0, 0, 0, 0, 1, 1, newID(), newID())


end -- while


end	



";

                // For example, if DatabaseTableName were MyProc, the first statement becomes
                // "create procedure MyProc", while @-variables and quoted strings in the body are
                // left unchanged.
                procText = string.Format(procText, DatabaseTableName);


                // The procedure body contains CAST, which Sql only accepts while allowCASTs is
                // set; the finally block turns it off again even when the execute throws.
                Sql.allowCASTs = true;
                // The try/finally keeps the flag from staying on if Sql.Execute throws, so later
                // statements are checked with CAST disallowed again.
                try
                {
                    // The whole procedure text is sent as one statement, because CREATE PROCEDURE
                    // has to be the only statement in its batch on SQL Server.
                    Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), procText);
                }
                finally
                {
                    // Other code that uses Sql relies on the flag being false outside this block.
                    Sql.allowCASTs = false;
                }

            }
        }
  
        /// <summary>
        /// Removes the procedure created by Create, using the same metadata name; it does not look
        /// at the database type first.
        /// </summary>
        public static void Drop(string connectionSpec)
        {
            // The same lookup Create uses, so Drop and Create act on the same database for a given
            // spec name.
            var ci = TContext.FindByConnectionSpecName(connectionSpec);

            // The name is added to the SQL as it is, without quoting, so the metadata value must
            // already be a valid procedure identifier.
            string drop = "drop proc " + DatabaseTableName;
            // Unlike Create, this passes false as a third argument to Sql.Execute.
            Sql.Execute(ci, drop, false);
        }
    }

  

}
