/*
 * Two kinds of QuickBooks party: Company (0) or Person (1).
 */
namespace Garrora.Accounting.Providers.QuickBooks
{
    public enum eCompanyType
    {
        Company,
        Person
    }
}
