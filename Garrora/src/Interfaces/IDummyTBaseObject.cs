/*
 * An internal contract that exposes a two-dimensional string array of columns.
 */
namespace Garrora.Interfaces
{
    internal interface IDummyTBaseObject
    {
        #region Properties

        string[,] Columns { get; }

        #endregion Properties
    }
}
