using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// One QuickBooks Online account as a nominal record. QuickBooks refers to an account by its
    /// Id, so that is the account reference; bank accounts are Bank, every other type Nominal.
    /// </summary>
    public class QBOAccount : INominalRecord
    {
        public string AccountRef { get; set; }
        public Account.AccountType Type { get; set; }
        public string Name { get; set; }
        public string NominalType { get; set; }

        public static QBOAccount Convert(Intuit.Ipp.Data.Account account)
        {
            return new QBOAccount
            {
                AccountRef = account.Id,
                Name = account.Name,
                Type = account.AccountType == Intuit.Ipp.Data.AccountTypeEnum.Bank ? Account.AccountType.Bank : Account.AccountType.Nominal,
                NominalType = account.AccountType.ToString()
            };
        }
    }
}
