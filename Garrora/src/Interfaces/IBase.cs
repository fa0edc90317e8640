using Garrora.Data.X;
namespace Garrora.Interfaces
{
    /// <summary>
    /// A persisted record that has a table name and a lock, update and cancel cycle.
    /// </summary>
    public interface IBase
    {
        #region Properties

        int ID { get; }

        string DatabaseTable { get; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// The overload that takes throwLockException lets the caller choose whether a failed lock
        /// throws.
        /// </summary>
        bool Lock();

        /// <summary>
        /// Lock the TBase object
        /// </summary>
        /// <returns>True - was locked, false if locked by another user</returns>
        bool Lock(bool throwLockException);

        /// <summary>
        /// Saves the changes. Call it after a successful Lock, and call Cancel instead to drop the
        /// changes and release the lock.
        /// </summary>
        void Update();

        /// <summary>
        /// If the object has been locked, this undoes the lock.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Set to true if something has changed
        /// </summary>
        bool SomethingChanged { get; set; }

        #endregion Public Methods
    }
}
