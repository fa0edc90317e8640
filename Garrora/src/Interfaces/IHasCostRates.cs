namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose rate links carry cost rates beside charge-out rates.
    /// </summary>
    public interface IHasCostRates
    {
    }
}
