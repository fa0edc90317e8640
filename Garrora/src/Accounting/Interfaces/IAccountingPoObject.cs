/*
 * Extends IAccountingObject for purchase orders: converts to a provider's IPurchaseOrder, then
 * runs account checks against that converted order.
 */
using Garrora.Data;

namespace Garrora.Accounting.Interfaces
{
    public interface IAccountingPoObject : IAccountingObject
    {
        IPurchaseOrder AsAccountingPO(IAccountsProvider provider);
        TInvoice.AccountingCheckInfo CheckForAccounts(IAccountsProvider ap, IPurchaseOrder accountsPo, CheckStuff checkStuff);
    }
}
