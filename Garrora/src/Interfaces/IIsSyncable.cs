namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose rows take part in sync (checked with 'is').
    /// </summary>
    public interface IIsSyncable
    {
    }
}
