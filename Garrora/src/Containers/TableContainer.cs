/*
 * Wraps one object description for a list in which each table can be ticked in or out, with
 * Include starting true. TableName and FriendlyName read from the description and return an empty
 * string instead of throwing when it is null.
 */
using Garrora.Data;

namespace Garrora.Containers
{
    public class TableContainer
    {
        TConst.ObjectDescription _ObjectDescription;
        private bool _Include = true;

        /// <summary>
        /// A null description is accepted here because the name properties guard against it.
        /// </summary>
        public TableContainer(TConst.ObjectDescription objectDescription)
        {
            _ObjectDescription = objectDescription;
        }
        public bool Include
        {
            get { return _Include; }
            set { _Include = value; }
        }
        public TConst.ObjectDescription ObjectDescription
        {
            get { return _ObjectDescription; }
            set { _ObjectDescription = value; }
        }

        public string TableName
        {
            get
            {
                if (_ObjectDescription == null) { return ""; }
                return _ObjectDescription.DatabaseTable;
            }
        }

        public string FriendlyName
        {
            get
            {
                if (_ObjectDescription == null) { return ""; }
                return _ObjectDescription.FriendlyName;
            }
        }
        
    }
}
