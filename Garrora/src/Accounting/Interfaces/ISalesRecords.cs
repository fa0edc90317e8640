namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Provides a generic interface to the sales records
    /// </summary>
    public interface ISalesRecords
    {
        /// <summary>
        /// Gets the first Record found
        /// </summary>
        /// <returns></returns>
        ISalesRecord GetFirst();
    }
}
