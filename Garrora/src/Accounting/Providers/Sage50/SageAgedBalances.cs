/*
 * Looks up a customer's sales record by account reference through a dynamic Sage workspace and, if
 * it is found, runs an aged balance calculation dated now and returns its total balance.
 */
using System;

namespace Garrora.Accounting.Providers.Sage50
{
    class SageAgedBalances
    {
        /// <summary>
        /// Must be set before GetTotalBalance is called, because that method creates its record
        /// object from it.
        /// </summary>
        public dynamic WorkSpace { get; set; }

        public double GetTotalBalance(string customerRef)
        {
            // Stays 0 when no record matches the reference.
            double result = 0d;
            dynamic obj = WorkSpace.CreateObject("SalesRecord");
            obj.Fields.Item("ACCOUNT_REF").Value = customerRef;

            // If is a Customer
            if (obj.Find(false))
            {
                dynamic agedbalances = obj.GetAgedBalances();

                agedbalances.SetAgedBalanceDate(DateTime.Now);
                agedbalances.SetIncludePaymentDate(DateTime.Now);

                agedbalances.SetAgedMode(SageAccountsProvider.GetAgedMode(WorkSpace));

                //Current
                agedbalances.SetAgedPeriodStart(1, 30);
                //Over 30
                agedbalances.SetAgedPeriodStart(2, 60);
                //Over 60
                agedbalances.SetAgedPeriodStart(3, 90);
                //Over 90
                agedbalances.SetOlderAgedPeriod(160);

                agedbalances.SetIncludeFuture(0);

                // Called after every setting above is applied and before the total is read.
                agedbalances.Calculate();

                result = agedbalances.GetTotalBalance();
            }
            return result;
        }
    }
}
