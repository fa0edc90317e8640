/*
 * Event data for a failed lock: the lock exception plus error, raise-on-error and cancel flags,
 * all writable by a handler.
 */
using System;

namespace Garrora.Data
{
    public class TLockErrorArgs : EventArgs
    {
        #region fields
        private Core.Exceptions.GarroraLockException _ex;
        private bool _raiseExceptionOnError;
        private bool _error;
        #endregion
        #region properties
        public bool RaiseExceptionOnError
        {
            get { return this._raiseExceptionOnError; }
            set { this._raiseExceptionOnError = value; }
        }
        public bool Error
        {
            get { return this._error; }
            set { this._error = value; }
        }
        public Core.Exceptions.GarroraLockException Exception
        {
            get { return this._ex; }
            set { this._ex = value; }
        }
        public bool Cancel { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Leaves every field at its default: no exception, and all three flags false.
        /// </summary>
        public TLockErrorArgs()
        {
        }

        /// <summary>
        /// Error is set true whenever this constructor runs, even for a null exception;
        /// RaiseExceptionOnError and Cancel stay false.
        /// </summary>
        public TLockErrorArgs(Core.Exceptions.GarroraLockException ex)
        {
            this._ex = ex;
            this._error = true;
        }
        #endregion
    }
}
