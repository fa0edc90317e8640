namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents invoices, quotes, credits, purchase orders
    /// </summary>
    public interface INumberedAccountingObject : IAccountingObject
    {
        /// <summary>
        /// Number is an int here, unlike the string in IStringNumbered. FullNumber is read-only.
        /// </summary>
        int Number { get; set; }
        string FullNumber { get; }
        string Prefix { get; set; } 
    }
}
