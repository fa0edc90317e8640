/*
 * Turns each eSearchOperator value into the text shown for it, and declares the abstract,
 * serializable type under which search criteria are passed around. GetSearchOperatorString is
 * static and keeps no state, so it can be called without any search item.
 */
using System;

namespace Garrora.Search
{
    [Serializable]
    public abstract class TSearchItem
    {
        /// <summary>
        /// Works as a plain lookup. Comparison operators come back as SQL-style symbols: NOT_EQUALS
        /// gives "&lt;&gt;" and LESS_THAN_EQUAL_TO gives "&lt;=". Word operators come back as
        /// title-case phrases such as "Has Other Than".
        /// </summary>
        public static string GetSearchOperatorString(eSearchOperator searchOperator)
        {
            // This empty start value is never returned, because every path through the switch,
            // default included, assigns a value.
            string searchOperatorString = "";

            switch (searchOperator)
            {
                case eSearchOperator.HAS:
                    searchOperatorString = "Has";
                    break;
                case eSearchOperator.HAS_OTHER_THAN:
                    searchOperatorString = "Has Other Than";
                    break;
                case eSearchOperator.IS:
                    searchOperatorString = "Is";
                    break;
                case eSearchOperator.EQUALS:
                    searchOperatorString = "=";
                    break;
                case eSearchOperator.NOT_EQUALS:
                    searchOperatorString = "<>";
                    break;
                case eSearchOperator.LESS_THAN:
                    searchOperatorString = "<";
                    break;
                case eSearchOperator.MORE_THAN:
                    searchOperatorString = ">";
                    break;
                case eSearchOperator.LESS_THAN_EQUAL_TO:
                    searchOperatorString = "<=";
                    break;
                case eSearchOperator.MORE_THAN_EQUAL_TO:
                    searchOperatorString = ">=";
                    break;
                case eSearchOperator.LIKE:
                    searchOperatorString = "Like";
                    break;
                case eSearchOperator.NOT_LIKE:
                    searchOperatorString = "Not Like";
                    break;
                case eSearchOperator.SOUNDS_LIKE:
                    searchOperatorString = "Sounds Like";
                    break;
                case eSearchOperator.NOT_SOUNDS_LIKE:
                    searchOperatorString = "Not Sounds Like";
                    break;
                case eSearchOperator.BETWEEN:
                    searchOperatorString = "Between";
                    break;
                case eSearchOperator.HAS_CHANGED:
                    searchOperatorString = "Has Changed";
                    break;
                case eSearchOperator.HAS_INCREASED:
                    searchOperatorString = "Has Increased";
                    break;
                case eSearchOperator.HAS_DECREASED:
                    searchOperatorString = "Has Decreased";
                    break;
                // Any value not listed, such as an integer cast to eSearchOperator outside the
                // named members, is shown as "=". That is the same text as EQUALS, so the returned
                // string alone cannot tell the two apart.
                default:
                    searchOperatorString = "=";
                    break;
            }

            return searchOperatorString;
        }
    }
}
