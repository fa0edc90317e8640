/*
 * Generic search engine whose Init hands the building of per-type search items to a new T
 * instance, passing the object types set at construction or through SetObjectTypes.
 */
using System.Collections.Generic;

using Garrora.Search;

namespace Garrora.Data.X.Amalgamation.Search {
    public class XASearchEngine<T> : XASearchEngineBase where T : XABase, new() {
        public XASearchEngine() {

        }
        public XASearchEngine(List<eObjectTypes> objectTypes) : base(objectTypes) {

        }
        public override void Init(List<string> requiredProperties, TSearchCriteriaGroup searchCriteria) {
            _requiredProperties = requiredProperties;
            _searchEngines = new T().BuildSearchEngines(_objectTypes, requiredProperties, searchCriteria);
        }
    }
}
