/*
 * Creates, drops and calls a SQL Server procedure that hands out the next certificate number.
 * Inside one transaction the procedure runs spallocateservernumber, keeps the returned ID in a
 * table variable, and when that ID is positive inserts a used row for the same item, company and
 * account, then selects the new row's identity. Otherwise it selects the allocation result back.
 * Exec builds an exec statement with quoted literals and returns the first value it gets. Create
 * must have run before Exec can succeed, and Drop removes the procedure by this name.
 */
using System;
using System.Text;

namespace Garrora.Data
{
    /// <summary>
    /// Claims a free number through spallocateservernumber, then writes a new used row numbered one
    /// above the highest used number for the same item, company and account.
    /// </summary>
    public class SPCreateNextServerCertificateNumber
    {
        /// <summary>
        /// The name is used by Drop and Exec; Create puts it into the format call, but the
        /// procedure text spells its lower-case name out directly.
        /// </summary>
        public static string DatabaseTableName = "SPCreateNextServerCertificateNumber";

        public static void Create()
        {
            // The allocator is called by position, so @itemcode lands in its @SchemaGuid
            // parameter, which it matches against ItemCode. For example, if used rows for that
            // item hold numbers 5 and 7, MAX gives 7 and the new row gets 8. With no used rows,
            // MAX is NULL and NULL + 1 stays NULL.
            Sql.Execute(string.Format(@"create PROCEDURE dbo.spcreatenextservercertificatenumber (
                                                          @accountnumber AS           nvarchar ( 50 ) ,
                                                          @clikcompanyid AS           INT,
                                                          @soaporderid AS             INT,
                                                          @applicationminorflavour AS nvarchar ( 50 ) ,
                                                          @datahash AS                nvarchar ( 256 ) ,
                                                          @itemcode AS                nvarchar ( 25 ) ,
                                                          @schemaguid AS              nvarchar ( 50 ) ) AS
  BEGIN
    BEGIN TRANSACTION
    DECLARE
      @newcertnumberid INT = NULL
      DECLARE
        @nextnumber INT = NULL;
        DECLARE
          @avaliblenumber INT = NULL;
          DECLARE
          @allocated TABLE ( id INT );
          INSERT INTO @allocated EXEC spallocateservernumber @itemcode, @clikcompanyid, @accountnumber
          SELECT @avaliblenumber = id FROM @allocated
          IF ( @avaliblenumber > 0 )
          BEGIN
            SELECT @nextnumber = max ( certificatenumber ) + 1
            FROM   servercertificatenumber
            WHERE  used = 1
                   AND itemcode = @itemcode
                   AND garroracompanyid = @clikcompanyid
                   AND accountnumber = @accountnumber
            INSERT INTO servercertificatenumber (
                                    accountnumber,
                                    garroracompanyid,
                                    certificatenumber,
                                    soaporderid,
                                    applicationminorflavour,
                                    datahash,
                                    used,
                                    dateadded,
                                    datemodified,
                                    itemcode,
                                    schemaguid )
                        VALUES (
                                    @accountnumber,
                                    @clikcompanyid,
                                    @nextnumber,
                                    @soaporderid,
                                    @applicationminorflavour,
                                    @datahash,
                                    1,
                                    getdate(),
                                    getdate(),
                                    @itemcode,
                                    @schemaguid )
                        SET @newcertnumberid = @@identity IF @@rowcount > 0 BEGIN
            SELECT @newcertnumberid
     END
END ELSE BEGIN
SELECT @avaliblenumber
END COMMIT TRANSACTION
END
",DatabaseTableName));
        }

        public static void Drop()
        {
            Sql.Execute(string.Format(@"drop procedure {0}", DatabaseTableName));
        }


        /// <summary>
        /// Returns the selected value, or -1 when none comes back.
        /// </summary>
        public Int32 Exec(ServerCertificateNumber numberObject)
        {

            StringBuilder strExec = new StringBuilder();

            strExec.Append("exec " + DatabaseTableName + " ");
            // Each text value goes through Quote before being placed between single quotes, so a
            // value such as O'Neil is sent as O''Neil.
            strExec.Append(String.Format("@AccountNumber='{0}',", Quote(numberObject.AccountNumber)));
            strExec.Append(String.Format("@ClikCompanyID={0},", numberObject.GarroraCompanyID));
            strExec.Append(String.Format("@SoapOrderID={0},", numberObject.SoapOrderID));
            // ToString runs before Quote, so the value is sent as its text form.
            strExec.Append(String.Format("@ApplicationMinorFlavour='{0}',", Quote(numberObject.ApplicationMinorFlavour.ToString())));
            strExec.Append(String.Format("@DataHash='{0}',", Quote(numberObject.DataHash)));
            strExec.Append(String.Format("@ItemCode='{0}',", Quote(numberObject.ItemCode)));
            strExec.Append(String.Format("@SchemaGUID='{0}'", Quote(numberObject.SchemaGUID)));

            // When no row could be claimed, the ELSE branch selects the allocator's result rather
            // than a new identity.
            Int32? outVal = Sql.ExecuteGetFirstValue(strExec.ToString());
            if (outVal != null && outVal.HasValue)
            {
                return outVal.Value;
            }
            return -1;
        }

        /// <summary>
        /// Doubles single quotes for a quoted SQL literal; null stays null.
        /// </summary>
        private static string Quote(object value)
        {
            // The first ?. covers a null value and the second covers a null ToString result.
            return value?.ToString()?.Replace("'", "''");
        }
    }
}
