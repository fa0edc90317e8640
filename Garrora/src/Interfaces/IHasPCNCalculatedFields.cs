namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose property change notifications include calculated fields.
    /// </summary>
    public interface IHasPCNCalculatedFields
    {
    }
}
