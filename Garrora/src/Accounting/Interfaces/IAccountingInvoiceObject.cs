using Garrora.Data;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Objects which can contain costs and nominal values should implement this interface.
    /// </summary>
    public interface IAccountingInvoiceObject: IAccountingObject
    {
        /// <summary>
        /// Gets the invoice as Garrora.Accounting.Interfaces.IInvoice
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        IInvoice AsAccountingInvoice(IAccountsProvider provider);

        /// <summary>
        /// Performs a comprehensive number of checks on the invoice to determine issues relating to posting to accounts.
        /// This includes nominal vs stock locations, customer account vs anonymous customer, whether any costed item is missing a nominal 
        /// code etc. 
        /// </summary>
        /// <param name="ap"></param>
        /// <param name="accountsInvoice"></param>
        /// <param name="checkStuff"></param>
        /// <returns></returns>
        TInvoice.AccountingCheckInfo CheckForAccounts(IAccountsProvider ap, IInvoice accountsInvoice, CheckStuff checkStuff);
    }
}
