using System;

namespace Garrora.Utilities
{
    /// <summary>
    /// Compares and hashes by BaseType and Context, so separately built instances can act as the
    /// same dictionary key. Both are set only in the constructor, which keeps the hash stable while
    /// stored.
    /// </summary>
    public class PCNTypeWrapper : IEquatable<PCNTypeWrapper>
    {
        public Type BaseType { get; private set; }

        /// <summary>
        /// Enum type items specifying implementation for a
        /// given context - i.e. Order.PluggableCodeNode.eContext (Order page) or Company.PluggableCodeNode.eContext (Opportunity page)
        /// </summary>
        /// <remarks>
        /// Each page may differ in the way its data is handled - hence different implementation
        /// may be required to read / write. This enum specifies which implementation is mapped to which page in the application
        /// </remarks>
        public ePCNContext Context { get; private set; }

        /// <summary>
        /// baseType may be null. Two null types compare equal, and a null type hashes as 0.
        /// </summary>
        public PCNTypeWrapper(Type baseType, ePCNContext context = ePCNContext.None)
        {
            BaseType = baseType;
            Context = context;
        }
       
        #region Equality

        public override bool Equals(object obj)
            => Equals(obj as PCNTypeWrapper);

        public bool Equals(PCNTypeWrapper obj)
            => obj != null 
               && obj.BaseType == BaseType 
               && obj.Context == Context;

        public static bool operator ==(PCNTypeWrapper obj1, PCNTypeWrapper obj2)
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

        public static bool operator !=(PCNTypeWrapper obj1, PCNTypeWrapper obj2)
            => !(obj1 == obj2);

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Hash is the BaseType hash times 397, XORed with the Context hash. With hashes 1
                // and 2 that gives 397 ^ 2 = 399.
                int hash = (BaseType?.GetHashCode() ?? 0);

                hash *= 397;

                hash = hash ^ Context.GetHashCode();

                return hash;
            }
        }

        #endregion

        /// <summary>
        /// This class was introduced to map by specific field in the look up string
        /// </summary>
        /// <remarks>
        /// By default the lookups were based on ePCNContext, which was okay for 
        /// the search by code or description, but was not appropriate when users
        /// wished to search by notes. 
        /// </remarks>
        public class PCNTypeLookUp
        {
            public string PropertyName { get; private set; }
            public object PropertyValue { get; private set; }
            public ePCNContext Context { get; private set; }

            public PCNTypeLookUp(string name, object value, ePCNContext context)
            {
                PropertyName = name;
                PropertyValue = value;
                Context = context;
            }
        }
    }
}
