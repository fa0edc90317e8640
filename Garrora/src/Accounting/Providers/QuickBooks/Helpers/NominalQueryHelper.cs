/*
 * Queries the chart of accounts through QBFC and converts each returned account into a
 * NominalRecord. BuildQueryRq clears the message set and appends an unfiltered account query.
 * GetFromRetList reads the name, account number and type of each entry, using GetAccountType to
 * turn the QuickBooks account type into the local flags.
 */
#region namespaces

using System;
using System.Collections.Generic;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.QuickBooks;
using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    public class NominalQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        public static List<INominalRecord> GetFromRetList(IAccountRetList nominalRetList)
        {
            List<INominalRecord> results = new List<INominalRecord>();

            if (nominalRetList == null) 
            {
                return results;
            }
            
            for (int i = 0; i < nominalRetList.Count; i++)
            {
                NominalRecord nr = new NominalRecord();
                IAccountRet nominal = nominalRetList.GetAt(i);
                nr.Name = nominal.Name.GetValue();
                // AccountRef comes from the account number, which stays null through GetValue when
                // an account has none; Type keeps its default when no account type is returned.
                nr.AccountRef = QBFCHelper.GetValue<string>(nominal.AccountNumber);

                if (nominal.AccountType != null)
                {
                    nr.Type = GetAccountType(nominal.AccountType.GetValue());
                }
                results.Add(nr);
            }

            return results;
        }

        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            //Set up the request
            requestMsgSet.AppendAccountQueryRq();
        }

        /// <summary>
        /// Every type maps to Nominal except atBank, which combines the Nominal and Bank flags.
        /// </summary>
        private static Account.AccountType GetAccountType(ENAccountType qbType)
        {
            Account.AccountType accType = Account.AccountType.Nominal;
            if (qbType == ENAccountType.atBank)
            {
                accType = Account.AccountType.Nominal | Account.AccountType.Bank;
            }

            return accType;
        }
        #endregion
    }
}
