/*
 * Creates, drops and calls a stored procedure that inserts one ServerCertificateNumber row from
 * the values of a given object. The row is added with Used set to 0, and with DateAdded and
 * DateModified set to the server's current time, which makes it available to the allocation
 * procedure. Exec builds the exec statement as text and returns the first value the procedure
 * selects, or -1 when there is none.
 */
using System;
using System.Text;

namespace Garrora.Data
{
    public class SPCreateServerCertificateNumbers
    {
        /// <summary>
        /// Used as the procedure name in Create, Drop and Exec; it differs from the class name.
        /// </summary>
        public static string DatabaseTableName = "SPServerCertificateNumbers";

        public static void Create()
        {
            Sql.Execute(string.Format(@"Create Procedure dbo.{0}
                                    (
                                    @AccountNumber as nvarchar(50),
                                    @GarroraCompanyID as int,
                                    @CertificateNumber as int,
                                    @SoapOrderID as int,
                                    @ApplicationMinorFlavour as nvarchar(50),
                                    @DataHash as nvarchar(256),
                                    @ItemCode as nvarchar(25),
									@SchemaGUID as nvarchar (50)
                                    )
                                    as
                                    begin
									begin transaction

									declare @newCertNumberID int  = null

                                    insert into ServerCertificateNumber (AccountNumber,GarroraCompanyID,CertificateNumber, SoapOrderID,ApplicationMinorFlavour,DataHash, Used,DateAdded, DateModified, ItemCode,SchemaGUID)
                                    values
                                    (
                                    @AccountNumber,
                                    @GarroraCompanyID,
                                    @CertificateNumber,
                                    @SoapOrderID,
                                    @ApplicationMinorFlavour,
                                    @DataHash,
                                    0,
                                    GetDate(),
                                    GetDate(),
                                    @ItemCode,
									@SchemaGUID
                                    )
									SET @newCertNumberID = @@IDENTITY
									if @@ROWCOUNT > 0 
									begin
									select @newCertNumberID
									end

									commit transaction


                                    end",DatabaseTableName));
        }

        public static void Drop()
        {
            Sql.Execute(string.Format(@"drop procedure {0}", DatabaseTableName));
        }


        /// <summary>
        /// String values are wrapped in single quotes after Quote doubles any quotes inside them. A
        /// null string becomes '' because String.Format writes a null argument as empty text.
        /// Numeric IDs are inserted without quotes.
        /// </summary>
        public Int32 Exec(ServerCertificateNumber numberObject)
        {

            StringBuilder strExec = new StringBuilder();

            strExec.Append("exec " + DatabaseTableName + " ");
            strExec.Append(String.Format("@AccountNumber='{0}',", Quote(numberObject.AccountNumber)));
            strExec.Append(String.Format("@GarroraCompanyID={0},", numberObject.GarroraCompanyID));
            strExec.Append(String.Format("@CertificateNumber={0},", numberObject.CertificateNumber));
            strExec.Append(String.Format("@SoapOrderID={0},", numberObject.SoapOrderID));
            // The flavour is sent as its enum name, which is what the nvarchar(50) parameter
            // expects.
            strExec.Append(String.Format("@ApplicationMinorFlavour='{0}',", Quote(numberObject.ApplicationMinorFlavour.ToString())));
            strExec.Append(String.Format("@DataHash='{0}',", Quote(numberObject.DataHash)));
            strExec.Append(String.Format("@ItemCode='{0}',", Quote(numberObject.ItemCode)));
            strExec.Append(String.Format("@SchemaGUID='{0}'", Quote(numberObject.SchemaGUID)));

            Int32? outVal =  Sql.ExecuteGetFirstValue(strExec.ToString());
            if(outVal != null && outVal.HasValue)
            {
                return outVal.Value;
            }
            // -1 tells the caller that the procedure selected no ID.
            return -1; 
        }

        /// <summary>
        /// Doubles single quotes, for example AB'C becomes AB''C; null stays null.
        /// </summary>
        private static string Quote(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }
    }
}
