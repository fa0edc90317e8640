/*
 * Declares a parameterless RecalculateReminders call that returns nothing.
 */
namespace Garrora.Interfaces
{
    public interface ICalculateReminders
    {
        #region Public Methods

        void RecalculateReminders();

        #endregion Public Methods
    }
}
