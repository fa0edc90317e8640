using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.WSDLs___notes.SimpleProxies
{
    /// <summary>
    /// The wrapper class for a count and a list of SimpleProxyList 
    /// </summary>
    public class SimpleProxyListWrapper<T, U> where T : ITBaseSimpleProxy<U> where U : TBase
    {

        /// <summary>
        /// The records count of the query statement
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// If the returned records count is zero with current parameters
        /// However the query statement executes well.
        /// </summary>
        public bool TooManyRecords => Count > 0 && (Items?.Count ?? 0) == 0;

        /// <summary>
        /// List containing data
        /// </summary>

        public List<T> Items { get; set; }
    }
}
