/*
 * Wraps a list of TContract records in an object that implements IIsPrintable, so the whole list
 * can be handed over as one printable unit. Every IIsPrintable member returns a fixed value or the
 * container itself, and nothing here reads or changes the list.
 */
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class ContractContainer : IIsPrintable
    {
        public List<TContract> Contracts { get; set; }

        public ContractContainer()
        {
            // Starting with an empty list keeps Contracts non-null unless a caller assigns null
            // through the public setter.
            this.Contracts = new List<TContract>();
        }

        #region IIsPrintable
        public string PrintName
        {
            get { return "Contract List"; }
        }

        public string OutputFilename
        {
            get { return "ContractList"; }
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
