/*
 * Event data holding an exception and an action that both constructors start at None; Fix is the
 * only other value.
 */
using System;
using System.Windows.Forms;

namespace Garrora.Data
{
    public class TInteractiveErrorArgs : EventArgs
    {
        public enum TInteractiveErrorArgsAction
        {
            None,
            Fix
        }

        private Exception _ex;
        public Exception Exception
        {
            get { return this._ex; }
            set { this._ex = value; }
        }
        public TInteractiveErrorArgsAction Action { get; set; }

        public TInteractiveErrorArgs()
        {
            this.Action = TInteractiveErrorArgsAction.None;
        }
        /// <summary>
        /// Chains to the parameterless constructor, so Action is None before the exception is
        /// stored.
        /// </summary>
        public TInteractiveErrorArgs(Exception ex)
            : this()
        {
            this._ex = ex;
        }

    }
}
