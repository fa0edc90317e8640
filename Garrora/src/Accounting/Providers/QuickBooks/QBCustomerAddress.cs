/*
 * Adds balance and parent-customer fields to a business address; GetAgedBalances reads
 * TotalBalance from each customer.
 */
namespace Garrora.Accounting.Providers.QuickBooks
{
    public class QBCustomerAddress : QBBusinessAddress
    {
        public double TotalBalance { get; set; }
        public int SubLevel { get; set; }
        public string ParentListID { get; set; }

        public QBCustomerAddress()
        {

        }
    }
}
