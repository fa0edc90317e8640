namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Balance lookup by customer reference. The result is a double.
    /// </summary>
    public interface IAgedBalances
    {
        /// <summary>
        /// Gets the total secured debt for all orders and invoices for the given customer
        /// </summary>
        /// <param name="customerRef"></param>
        /// <returns></returns>
        double GetTotalBalance(string customerRef);
    }
}
