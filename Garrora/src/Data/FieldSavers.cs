using System;
using System.Linq.Expressions;

namespace Garrora.Data
{
    /// <summary>
    /// Supplies the value of a field to save through a delegate.
    /// </summary>
    public class FuncFieldSaver : FieldSaver
    {
        /// <summary>
        /// The delegate runs on each GetValue, so the value saved is the one current at save time.
        /// </summary>
        private Func<object> func;

        public FuncFieldSaver(Func<object> func, string name) : base(name)
        {
            this.func = func;
        }

        public override object GetValue()
        {
            return func();
        }
    }

    /// <summary>
    /// Supplies the value of a property to save; a null value is replaced by the default of T.
    /// </summary>
    public class PropFieldSaver<T> : FieldSaver
    {
        private Expression<Func<object>> selector;

        public PropFieldSaver(Expression<Func<object>> selector, string name) : base(name)
        {
            this.selector = selector;
        }

        public override object GetValue()
        {
            // The expression is compiled on every call, which is costly but always reads the
            // current property value.
            var value = selector.Compile()();
            if (value == null)
            {
                // A null becomes default(T), so a null string is passed on as null, while a null
                // value type becomes its zero value.
                return default(T);
            }
            return value;
        }
    }
}
