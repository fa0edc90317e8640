/*
 * Pairs a PCNTypeWrapper with an eActionListGroups value so that the two together act as one
 * value-compared key for hashed collections or ==. Equals(object) forwards to the typed Equals, ==
 * handles nulls before calling it, and GetHashCode mixes the same two values.
 */
using System;

namespace Garrora.Utilities
{
    public class PCNActionListTable : IEquatable<PCNActionListTable>
    {
        public PCNTypeWrapper PCNTypeWrapper { get;private set; }
        public eActionListGroups ActionListTable { get;private set; }

        public PCNActionListTable(PCNTypeWrapper pcnType, eActionListGroups actionListTable)
        {
            this.PCNTypeWrapper = pcnType;
            ActionListTable = actionListTable;
        }
        

        #region Equality

        public override bool Equals(object obj)
            => Equals(obj as PCNActionListTable);

        /// <summary>
        /// The wrapper test uses PCNTypeWrapper's ==, so distinct wrappers with the same BaseType
        /// and Context match; obj != null goes through the overloaded operator, whose
        /// ReferenceEquals check avoids recursion.
        /// </summary>
        public bool Equals(PCNActionListTable obj)
            => obj != null
            && obj.PCNTypeWrapper == this.PCNTypeWrapper
            && obj.ActionListTable == ActionListTable;

        public static bool operator ==(PCNActionListTable obj1, PCNActionListTable obj2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(obj1, obj2))
            { return true; };

            // If one is null, but not both, return false.
            if (((object)obj1 == null) || ((object)obj2 == null))
            { return false; };

            // Return true if the fields match:
            return obj1.Equals(obj2);
        }

        public static bool operator !=(PCNActionListTable obj1, PCNActionListTable obj2)
            => !(obj1 == obj2);

        /// <summary>
        /// A null wrapper counts as 0; for example, wrapper hash 2 and enum hash 5 give 2*397 ^ 5 =
        /// 799.
        /// </summary>
        public override int GetHashCode()
        {
            // The multiply can exceed int range; unchecked wraps it instead of throwing in a
            // checked build.
            unchecked // Overflow is fine, just wrap
            {
                int hash = (PCNTypeWrapper?.GetHashCode() ?? 0);

                hash *= 397;

                hash = hash ^ this.ActionListTable.GetHashCode();

                return hash;
            }
        }
        #endregion

    }
}
