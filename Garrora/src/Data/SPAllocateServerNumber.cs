/*
 * Creates, drops and calls a stored procedure that hands out one unused row of
 * ServerCertificateNumber for a given item code, company and account. Inside a transaction, the
 * procedure takes the lowest matching ID where Used is 0, holding an update lock. It marks that
 * row as used and commits, or rolls back when there is no match. In both cases it selects @NextID,
 * which is NULL when nothing was found.
 */
using System;
using System.Text;


namespace Garrora.Data
{
    public class SPAllocateServerNumber
    {
        /// <summary>
        /// Holds the procedure name, which Drop and Exec use; Create writes the same name literally
        /// in its script.
        /// </summary>
        public static string DatabaseTableName = "SPAllocateServerNumber";

        public static void Create()
        {
            Sql.Execute(string.Format(@"    CREATE PROCEDURE [dbo].[SPAllocateServerNumber] 
		                                @SchemaGuid nvarchar(30),
		                                @GarroraCompanyID int,
		                                @AccountNumber nvarchar(30)

                                    AS
                                    BEGIN
	                                    BEGIN TRANSACTION;

		                                DECLARE @NextNumber int = NULL
		                                DECLARE @NextID int = NULL

		                                SELECT @NextID=MIN(ID)  FROM [dbo].[ServerCertificateNumber]  WITH (UPDLOCK) where Used=0 and ItemCode=@SchemaGuid and GarroraCompanyID =@GarroraCompanyID and AccountNumber =@AccountNumber
		                                IF @NextID > 0
		                                BEGIN
			                                UPDATE [dbo].[ServerCertificateNumber] SET Used= 1 where ID = @NextID;
			                                COMMIT TRANSACTION;
		                                END
		                                ELSE BEGIN
			                                ROLLBACK TRANSACTION
		                                END
		                                Select @NextID


                                    END",DatabaseTableName));
        }

        public static void Drop()
        {
            Sql.Execute(string.Format(@"drop procedure {0}", DatabaseTableName));
        }


        public Int32? Exec(string accountNo, int  garroraID, string  schemaGuid)
        {

            StringBuilder strExec = new StringBuilder();

            strExec.Append("exec " + DatabaseTableName + " ");
            strExec.Append(String.Format("@SchemaGuid='{0}',", schemaGuid?.Replace("'", "''")));
            strExec.Append(String.Format("@GarroraCompanyID={0},", garroraID));
            strExec.Append(String.Format("@AccountNumber='{0}'", accountNo?.Replace("'", "''")));
            
            Int32? outVal =  Sql.ExecuteGetFirstValue(strExec.ToString());
          
            return outVal;
        }

    }
}
