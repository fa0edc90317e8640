namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents an address associated with a customer
    /// </summary>
    public interface ICustomerAddress : IBusinessAddress
    {
    }
}
