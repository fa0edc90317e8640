namespace Garrora.Data.X.Interfaces
{
    /// <summary>
    /// Marks an X object whose type descriptor adds its classifications as properties.
    /// </summary>
    public interface IXClassificationTypeDescriptor
    {
    }
}
