/*
 * Event data for a rights failure: the NoRights exception, an error flag that the exception
 * constructor sets true, and a cancel flag.
 */
using System;

namespace Garrora.Data
{
    public class TPrivilegeErrorArgs : EventArgs
    {
        public TPrivilegeErrorArgs()
        {
        }
        public TPrivilegeErrorArgs(Core.Exceptions.NoRights ex)
        {
            Exception = ex;
            Error = true;
        }
        public bool Error { get; set; }
        public Core.Exceptions.NoRights Exception { get; set; }
        public bool Cancel { get; set; }
    }
}
