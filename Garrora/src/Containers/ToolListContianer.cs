/*
 * Wraps a list of TTool entries in an IIsPrintable object so the tool list can be printed as one
 * unit. The interface members return fixed strings, this container's type, or the container
 * itself.
 */
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class ToolListContianer : IIsPrintable
    {
        public List<TTool> Tools
        {
            get;
            set;
        }

        public ToolListContianer()
        {
            // The list starts empty, so Tools is non-null unless a caller assigns null through the
            // public setter.
            this.Tools = new List<TTool>();
        }

        #region IIsPrintable
        public string PrintName
        {
            get { return "Tool List"; }
        }

        public string OutputFilename
        {
            get { return "ToolList"; }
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
            get
            {
                return this;
            }
        }

        public bool UseInternalObjectAsRoot
        {
            get { return false; }
        }
        #endregion
    }
}
