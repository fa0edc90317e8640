/*
 * Reports whether an object has been printed and whether it has been emailed.
 */
namespace Garrora.Interfaces
{
    public interface IPrintable
    {
        #region Properties (2)

        bool IsPrinted { get; }
        bool IsEmailed { get; }

        #endregion Properties
    }
}
