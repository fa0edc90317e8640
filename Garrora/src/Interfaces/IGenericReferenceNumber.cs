namespace Garrora.Interfaces
{
    /// <summary>
    /// Defines a notion of a Generic Reference Number that is applicable to all tables
    /// </summary>
    public interface IGenericReferenceNumber
    {
        #region Properties

        string GenericReferenceNumber { get; }

        #endregion Properties
    }
}
