using System;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Reload, Cancel and Update are shared by every accounting record that can be posted.
    /// </summary>
    public interface IAccountingObject
    {
        void Reload();
        void Cancel();
        void Update();

        /// <summary>
        /// This is for any forced locks which bypass all checks, so should be used with care
        /// </summary>
        /// <param name="something"></param>
        /// <returns></returns>
        bool Lock(bool something);
        /// <summary>
        /// PostedAccounts and PostedAccountsDate are set separately, so nothing in this interface
        /// keeps them in step.
        /// </summary>
        bool PostedAccounts { get; set; }
        DateTime? PostedAccountsDate { get; set; }
        /// <summary>
        /// Reference is read-only through this interface.
        /// </summary>
        string Reference { get; }

        /// <summary>
        /// Changes the last updated date i.e. something changed that doesn't take place in this source module
        /// </summary>
        void SetSomethingChanged();
    }
}
