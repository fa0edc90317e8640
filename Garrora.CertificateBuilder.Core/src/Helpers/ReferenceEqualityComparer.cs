using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Garrora.CertificateBuilder.Core.Helpers
{
    /// <summary>
    /// Equality by reference, as == on object compares references.
    /// </summary>
    public class ReferenceEqualityComparer : EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }

        public override int GetHashCode(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // Uses the identity hash, which agrees with reference equality whatever the type
            // does with GetHashCode.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
