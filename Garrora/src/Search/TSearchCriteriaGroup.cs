/*
 * Holds an ordered list of search items, criteria or nested groups, combined by one logic
 * operator, so groups can nest into a tree of conditions.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    [Serializable()]
    public class TSearchCriteriaGroup : TSearchItem
    {
        public List<TSearchItem> Items;
        public eSearchLogicOperator _LogicOperator;
        public string _Description; 

        public eSearchLogicOperator LogicOperator
        {
            get { return this._LogicOperator; }
            set { this._LogicOperator = value; }
        }

        public string Description
        {
            get { return this._Description; }
            set { this._Description = value; }
        }

        /// <summary>
        /// Chains to the operator constructor with AND; Items is then set to a new empty list
        /// again.
        /// </summary>
        public TSearchCriteriaGroup():this(eSearchLogicOperator.AND)
        {
            Items = new System.Collections.Generic.List<TSearchItem>();
        }

        public TSearchCriteriaGroup(eSearchLogicOperator logicOperator)
        {
            Items = new System.Collections.Generic.List<TSearchItem>();
            LogicOperator = logicOperator;
        }

        public override string ToString()
        {
            // A null or empty Description shows the fixed label instead.
            if (this.Description == null || this.Description == "")
                return "Custom Filter";
            else
                return this.Description;
        }


    }
}
