/*
 * Creates, on SQL Server connections only, a stored procedure that records an access to a
 * SkynetData row. For ids above zero, a 'read' updates LastRead and Reads in SkynetData. A
 * SkynetAccessDate row is then inserted, with Reads starting at 1 for 'read' and 0 otherwise, or,
 * if one exists, has its date refreshed and Reads and versionnumber incremented whatever the
 * access type. Drop removes the procedure by the same metadata name.
 */
using Core;

namespace Garrora.Data
{

    public class SPUpdateSkynetReads
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(SPUpdateSkynetReads)].DatabaseTable;

       
        public static void Create(string connectionSpec)
        {

            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
            {
                // string.Format runs on this text, so it must contain no braces other than {0}.
                string procText = @"

CREATE PROCEDURE {0} (@accessType nvarchar(100), @id int, @objectType nvarchar(100), @DBGUID nvarchar(100) )
as
begin

-- v2 - 15/11/18 - Now *also* updates the LastRead and Reads columns in SkynetData, with a view to removing SkynetAccessDate

declare @readstart as int
set @readstart = 0

if (@id > 0)
Begin

-- v2 start (15/11/18)
	IF (@accessType = 'read') BEGIN		-- Otherwise, it's 'write' which means we're not, err reading :-)

        UPDATE[SkynetData] SET LastRead = GetDate(), Reads = Reads + 1 WHERE id = @id

    END
-- v2 end



    IF(NOT EXISTS(SELECT * FROM SkynetAccessDate WHERE SkynetDataID = @id))

    BEGIN

        if (@accessType = 'read')
                    begin
                        set @readstart = 1

        end

        INSERT INTO SkynetAccessDate(SkynetDataID, DateAccessed, Reads, ObjectType, _SKYNET_DatabaseGUID,
                    DateAdded, DateModified, archived, Deleted, queued, demo, versionnumber)

                    VALUES(@id, GetDate(), @readstart, @objectType, @DBGUID, GetDate(), GetDate(), 0, 0, 0, 0, 1)

    END
    ELSE

    BEGIN
        UPDATE SkynetAccessDate
        SET DateAccessed = GetDate(),
		Reads = Reads + 1,
		DateModified = GetDate(),
		versionnumber = versionnumber + 1

        WHERE SkynetDataID = @id

    END
end
end

";

                // Fills {0} with the metadata name, so Create and Drop use the same procedure
                // name.
                procText = string.Format(procText, DatabaseTableName);

                Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), procText);
            }
        }

        /// <summary>
        /// Runs on the connection found by the given spec name.
        /// </summary>
        public static void Drop(string connectionSpec)
        {
            var ci = TContext.FindByConnectionSpecName(connectionSpec);

            string drop = "drop proc " + DatabaseTableName;
            Sql.Execute(ci, drop, false);
           
        }
    }
}
