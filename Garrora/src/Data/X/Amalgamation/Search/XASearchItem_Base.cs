/*
 * Type-erased contract for a search item, so the engine can keep items of different generic types
 * in one list and key its result dictionaries by GetGenericType.
 */
using System.Collections;
using System.Collections.Generic;

using Garrora.Search;

namespace Garrora.Data.X.Amalgamation.Search {
    public abstract class XASearchItem_Base {

        public abstract System.Type GetGenericType();
        public abstract IDictionary GetDictionary<U>(List<U> _list) where U : XABase, new();
        public TSearchCriteriaGroup SearchCriteria { get; protected set; }
        public List<string> RequiredProperties { get; protected set; }

    }
}
