using System;
using System.Linq.Expressions;

namespace Garrora.Utilities
{
    public class ClrHelpers
    {
        /// <summary>
        /// Gets the name of a property. For example C.Prop(() => item.Id) gets 'Id'
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            // Only a member access at the top of the lambda is accepted. A lambda wrapped in a
            // conversion, such as a value type converted to object, fails here.
            MemberExpression me = propertyLambda.Body as MemberExpression;
            if (me == null)
            {
                throw new ArgumentException(
                    "You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
            }
            return me.Member.Name;
        }
    }

    /// <summary>
    /// A short alias for ClrHelpers.GetPropertyName.
    /// </summary>
    public class C
    {
        /// <summary>
        /// Gets the name of a property. For example C.Prop(() => item.Id) gets 'Id'
        /// </summary>
        public static string Prop<T>(Expression<Func<T>> propertyLambda)
        {
            return ClrHelpers.GetPropertyName(propertyLambda);
        }
    }
}
