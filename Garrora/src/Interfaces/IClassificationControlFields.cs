namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object that holds the user value fields a classification control edits (a
    /// classification link).
    /// </summary>
    public interface IClassificationControlFields
    {
    }
}
