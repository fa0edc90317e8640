/*
 * Loads non-archived rows from the Accounts table in three ways: all accounts, the accounts for
 * one GarroraID, or the accounts matching an account number. Each method builds the same column
 * list and passes the SQL text to MDBGetter.GetList, which returns the models.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data_Classes.DBModels.Penguin
{
    public class MPenguinAccount : MBase
    {
        public int ID { get; set; }
        public int GarroraID { get; set; }
        public string CompanyName { get; set; }
        public string ELLATRA_AccountNumber { get; set; }
        public bool Purchased { get; set; }
        /// <summary>
        /// These DateTime fields are not nullable, so a missing date cannot be held as null on the
        /// model.
        /// </summary>
        public DateTime PurchasedDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int DesktopLicences { get; set; }
        public int TabletLicences { get; set; }
        public string CertificateOrders_EmaillAddress { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime DateModified { get; set; }
        public int ModifiedUserID { get; set; }
        public bool Archived { get; set; }

        public static List<MPenguinAccount> GetList()
        {
            // This string.Format has no placeholders, so it returns "Archived = 0" unchanged.
            string q = "select ID, GarroraID, CompanyName, ELLATRA_AccountNumber, Purchased, " +
                       "PurchasedDate, ExpiryDate, DesktopLicences, TabletLicences, CertificateOrders_EmaillAddress, " +
                       "DateAdded, DateModified, ModifiedUserID, Archived " +
                       "from Accounts Where " + string.Format("Archived = 0");
            MDBGetter<MPenguinAccount> g = new MDBGetter<MPenguinAccount>();
            return g.GetList(q);
        }

        public static List<MPenguinAccount> GetList(int garroraID)
        {
            // The string.Format call wraps only the final concatenated literal, which is the part
            // holding {0} for garroraID; the earlier column literals are joined outside it.
            string q = "select ID, GarroraID, CompanyName, ELLATRA_AccountNumber, Purchased, " +
                       "PurchasedDate, ExpiryDate, DesktopLicences, TabletLicences, " +
                       string.Format("CertificateOrders_EmaillAddress, DateAdded, DateModified, ModifiedUserID, Archived " +
                       "from Accounts Where GarroraID = {0} and Archived = 0", garroraID);
            MDBGetter<MPenguinAccount> g = new MDBGetter<MPenguinAccount>();
            return g.GetList(q);
        }

        public static List<MPenguinAccount> GetListForAccountNumber(string accountNumber)
        {
            // A null account number is treated as empty, and each single quote is doubled so the
            // value stays inside its quoted literal; for example, AB'12 becomes 'AB''12'.
            string q = "select ID, GarroraID, CompanyName, ELLATRA_AccountNumber, Purchased, " +
                       "PurchasedDate, ExpiryDate, DesktopLicences, TabletLicences, CertificateOrders_EmaillAddress, " +
                       "DateAdded, DateModified, ModifiedUserID, Archived " +
                       "from Accounts Where ELLATRA_AccountNumber = '" + (accountNumber ?? "").Replace("'", "''") + "' and Archived = 0";
            MDBGetter<MPenguinAccount> g = new MDBGetter<MPenguinAccount>();
            return g.GetList(q);
        }
    }
}
