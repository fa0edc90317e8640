/*
 * Holds a list of TContact entries as a printable staff list through IIsPrintable. The interface
 * members return fixed strings, this container's own type, or the container itself.
 */
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class StaffListContainer : IIsPrintable
    {
        public List<TContact> Staff { get; set; }

        public StaffListContainer()
        {
            // An empty list is created here, so Staff is non-null until a caller replaces it
            // through the setter.
            Staff = new List<TContact>();
        }

        #region IIsPrintable
        public string PrintName
        {
            get { return "Staff List"; }
        }

        public string OutputFilename
        {
            get { return "StaffList"; }
        }

        public System.Type PrintType
        {
            get { return this.GetType(); }
        }

        public string PrintDatabaseTableName
        {
            get { return "ONID"; }
        }

        public object GetInternalObject
        {
            get { return this; }
        }

        public bool UseInternalObjectAsRoot
        {
            get { return false; }
        }
        #endregion
    }
}
