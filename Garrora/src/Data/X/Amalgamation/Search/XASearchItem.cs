/*
 * Search item for one underlying object type T. It runs the search on a new T with its stored
 * criteria and required properties, keeps the raw results as a dictionary, and wraps each result
 * for the amalgamated list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Garrora.Data.X.Amalgamation.Search {
    public class XASearchItem<T> : XASearchItem_Base where T : XBase, new() {
        public XASearchItem(Garrora.Search.TSearchCriteriaGroup searchCriteria, List<string> requiredProperties) {
            SearchCriteria = searchCriteria;
            RequiredProperties = requiredProperties;
        }
        public override System.Type GetGenericType() {
            return typeof(T);
        }
        public override IDictionary GetDictionary<U>(List<U> _list) {
            Dictionary<int, T> dict = new T().GetDictionary<T>(RequiredProperties, SearchCriteria, "");
            // Appends to the caller's list rather than replacing it, which is how _BuildList
            // collects each item's results.
            _list.AddRange(XAmalgamationItemBase.BuildList<U, XAmalgamationItem<T>, T>(dict));
            return dict;
        }
    }
}
