// Stand-in for the DevExpress criteria evaluator (DevExpress.Data.Filtering.Helpers): the vendor
// library can't be had here. Runs a parsed CriteriaOperator against objects, reading their
// properties through a context descriptor. Only what the project's code uses.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>
    /// A property path as named in the criteria ([A.B] gives "A.B").
    /// </summary>
    public class EvaluatorProperty
    {
        public EvaluatorProperty(string propertyPath)
        {
            PropertyPath = propertyPath;
        }

        public string PropertyPath { get; private set; }
    }

    /// <summary>
    /// Tells the evaluator how to read properties of the objects it runs on.
    /// </summary>
    public abstract class EvaluatorContextDescriptor
    {
        public abstract object GetPropertyValue(object source, EvaluatorProperty propertyPath);
        public abstract EvaluatorContext GetNestedContext(object source, string propertyPath);
        public abstract IEnumerable GetCollectionContexts(object source, string collectionName);
    }

    /// <summary>
    /// Reads properties by name through the component model; a dotted path walks nested objects.
    /// </summary>
    public class EvaluatorContextDescriptorDefault : EvaluatorContextDescriptor
    {
        public override object GetPropertyValue(object source, EvaluatorProperty propertyPath)
        {
            object value = source;
            foreach (string part in propertyPath.PropertyPath.Split('.'))
            {
                if (value == null)
                {
                    return null;
                }
                PropertyDescriptor property = TypeDescriptor.GetProperties(value).Find(part, true);
                if (property == null)
                {
                    throw new InvalidPropertyPathException(propertyPath.PropertyPath);
                }
                value = property.GetValue(value);
            }
            return value;
        }

        public override EvaluatorContext GetNestedContext(object source, string propertyPath)
        {
            return new EvaluatorContext(this, GetPropertyValue(source, new EvaluatorProperty(propertyPath)));
        }

        public override IEnumerable GetCollectionContexts(object source, string collectionName)
        {
            return GetPropertyValue(source, new EvaluatorProperty(collectionName)) as IEnumerable;
        }
    }

    /// <summary>
    /// An object seen through a descriptor.
    /// </summary>
    public class EvaluatorContext
    {
        public EvaluatorContext(EvaluatorContextDescriptor descriptor, object source)
        {
            Descriptor = descriptor;
            Source = source;
        }

        public EvaluatorContextDescriptor Descriptor { get; private set; }
        public object Source { get; private set; }
    }

    public class InvalidPropertyPathException : Exception
    {
        public InvalidPropertyPathException(string path) : base("The property '" + path + "' does not exist.")
        {
        }
    }

    /// <summary>
    /// Evaluates a criteria against objects: Fit tells whether one passes, Filter keeps those that do.
    /// </summary>
    public class ExpressionEvaluator
    {
        private readonly CriteriaRun run;
        private readonly CriteriaOperator criteria;

        public ExpressionEvaluator(EvaluatorContextDescriptor descriptor, CriteriaOperator criteria, bool caseSensitive)
        {
            this.run = new CriteriaRun(descriptor, caseSensitive);
            this.criteria = criteria;
        }

        public ExpressionEvaluator(EvaluatorContextDescriptor descriptor, CriteriaOperator criteria)
            : this(descriptor, criteria, true)
        {
        }

        public object Evaluate(object source)
        {
            return criteria == null ? null : criteria.Evaluate(run, source);
        }

        /// <summary>
        /// True when the object passes; an empty criteria passes everything.
        /// </summary>
        public bool Fit(object source)
        {
            return criteria == null || CriteriaRun.IsTrue(criteria.Evaluate(run, source));
        }

        /// <summary>
        /// The objects that pass, in their order.
        /// </summary>
        public ICollection Filter(IEnumerable objects)
        {
            var result = new ArrayList();
            foreach (object o in objects)
            {
                if (Fit(o))
                {
                    result.Add(o);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The operators and functions of the criteria language.
    /// </summary>
    internal sealed class CriteriaRun
    {
        private readonly EvaluatorContextDescriptor descriptor;
        private readonly bool caseSensitive;

        public CriteriaRun(EvaluatorContextDescriptor descriptor, bool caseSensitive)
        {
            this.descriptor = descriptor;
            this.caseSensitive = caseSensitive;
        }

        private StringComparison Comparison
        {
            get { return caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase; }
        }

        public object GetProperty(object source, string path)
        {
            return descriptor.GetPropertyValue(source, new EvaluatorProperty(path));
        }

        public static bool IsTrue(object value)
        {
            return value is bool && (bool)value;
        }

        public object Apply(OperatorNode node, object source)
        {
            Func<int, object> arg = i => node.Operands[i].Evaluate(this, source);
            switch (node.Name.ToLowerInvariant())
            {
                case "and":
                    return IsTrue(arg(0)) && IsTrue(arg(1));
                case "or":
                    return IsTrue(arg(0)) || IsTrue(arg(1));
                case "not":
                    return !IsTrue(arg(0));
                case "=":
                    return AreEqual(arg(0), arg(1));
                case "<>":
                    return !AreEqual(arg(0), arg(1));
                case "<":
                    return Order(arg(0), arg(1), c => c < 0);
                case "<=":
                    return Order(arg(0), arg(1), c => c <= 0);
                case ">":
                    return Order(arg(0), arg(1), c => c > 0);
                case ">=":
                    return Order(arg(0), arg(1), c => c >= 0);
                case "like":
                    return Like(arg(0), arg(1));
                case "in":
                    {
                        object value = arg(0);
                        for (int i = 1; i < node.Operands.Count; i++)
                        {
                            if (AreEqual(value, arg(i)))
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                case "between":
                    {
                        object value = arg(0);
                        return IsTrue(Order(value, arg(1), c => c >= 0)) && IsTrue(Order(value, arg(2), c => c <= 0));
                    }
                case "isnull":
                    if (node.Operands.Count == 2)
                    {
                        object value = arg(0);
                        return IsNull(value) ? arg(1) : value;
                    }
                    return IsNull(arg(0));
                case "isnullorempty":
                    return IsNull(arg(0)) || Convert.ToString(arg(0)) == "";
                case "+":
                    {
                        object a = arg(0), b = arg(1);
                        if (a is string || b is string)
                        {
                            return Convert.ToString(a) + Convert.ToString(b);
                        }
                        return Arithmetic(a, b, (x, y) => x + y);
                    }
                case "-":
                    return Arithmetic(arg(0), arg(1), (x, y) => x - y);
                case "*":
                    return Arithmetic(arg(0), arg(1), (x, y) => x * y);
                case "/":
                    return Arithmetic(arg(0), arg(1), (x, y) => x / y);
                case "%":
                    return Arithmetic(arg(0), arg(1), (x, y) => x % y);
                case "minus":
                    return Arithmetic(0, arg(0), (x, y) => x - y);
                case "contains":
                    return Text(arg(0)) != null && Text(arg(0)).IndexOf(Text(arg(1)) ?? "", Comparison) >= 0;
                case "startswith":
                    return Text(arg(0)) != null && Text(arg(0)).StartsWith(Text(arg(1)) ?? "", Comparison);
                case "endswith":
                    return Text(arg(0)) != null && Text(arg(0)).EndsWith(Text(arg(1)) ?? "", Comparison);
                case "upper":
                    return Text(arg(0))?.ToUpper();
                case "lower":
                    return Text(arg(0))?.ToLower();
                case "trim":
                    return Text(arg(0))?.Trim();
                case "len":
                    return Text(arg(0))?.Length;
                case "tostr":
                    return Text(arg(0));
                case "concat":
                    {
                        var sb = new StringBuilder();
                        for (int i = 0; i < node.Operands.Count; i++)
                        {
                            sb.Append(Text(arg(i)));
                        }
                        return sb.ToString();
                    }
                case "substring":
                    {
                        string s = Text(arg(0));
                        int start = Convert.ToInt32(arg(1));
                        return node.Operands.Count > 2 ? s?.Substring(start, Convert.ToInt32(arg(2))) : s?.Substring(start);
                    }
                case "iif":
                    for (int i = 0; i + 1 < node.Operands.Count; i += 2)
                    {
                        if (IsTrue(arg(i)))
                        {
                            return arg(i + 1);
                        }
                    }
                    return node.Operands.Count % 2 == 1 ? arg(node.Operands.Count - 1) : null;
                case "abs":
                    return IsNull(arg(0)) ? null : (object)Math.Abs(Convert.ToDecimal(arg(0)));
                case "round":
                    return IsNull(arg(0)) ? null : (object)Math.Round(Convert.ToDecimal(arg(0)), node.Operands.Count > 1 ? Convert.ToInt32(arg(1)) : 0);
                case "now":
                    return DateTime.Now;
                case "getdate":
                    return IsNull(arg(0)) ? null : (object)Convert.ToDateTime(arg(0)).Date;
                case "today":
                case "localdatetimetoday":
                    return DateTime.Today;
                case "getyear":
                    return IsNull(arg(0)) ? null : (object)Convert.ToDateTime(arg(0)).Year;
                case "getmonth":
                    return IsNull(arg(0)) ? null : (object)Convert.ToDateTime(arg(0)).Month;
                case "getday":
                    return IsNull(arg(0)) ? null : (object)Convert.ToDateTime(arg(0)).Day;
                // Any function outside this list throws here. The DevExpress criteria language has
                // more functions, for example AddDays and GetHour.
                default:
                    throw new InvalidOperationException("The criteria function '" + node.Name + "' is not known.");
            }
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        private static string Text(object value)
        {
            return IsNull(value) ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private static bool IsNumber(object value)
        {
            return value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal || value is Enum;
        }

        /// <summary>
        /// Both operands become decimals here, so every result is a decimal, even for two ints.
        /// Dividing by zero therefore throws DivideByZeroException. DevExpress's evaluator keeps a
        /// numeric type promoted from the operands instead.
        /// </summary>
        private static object Arithmetic(object a, object b, Func<decimal, decimal, decimal> op)
        {
            if (IsNull(a) || IsNull(b))
            {
                return null;
            }
            return op(Convert.ToDecimal(a, CultureInfo.InvariantCulture), Convert.ToDecimal(b, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Compares two values: numbers by value, enums by number or name, dates, and text by the
        /// evaluator's case rule. Null only compares with null.
        /// </summary>
        private int? Compare(object a, object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b) ? (int?)0 : null;
            }
            if (a is Enum && b is string)
            {
                return string.Compare(a.ToString(), (string)b, Comparison);
            }
            if (b is Enum && a is string)
            {
                return string.Compare((string)a, b.ToString(), Comparison);
            }
            if (a is bool || b is bool)
            {
                return Convert.ToBoolean(a).CompareTo(Convert.ToBoolean(b));
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            }
            if (a is DateTime || b is DateTime)
            {
                return Convert.ToDateTime(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDateTime(b, CultureInfo.InvariantCulture));
            }
            if ((IsNumber(a) && b is string) || (IsNumber(b) && a is string))
            {
                decimal x, y;
                if (decimal.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out x)
                    && decimal.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out y))
                {
                    return x.CompareTo(y);
                }
            }
            if (a is Guid || b is Guid)
            {
                return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            return string.Compare(Text(a), Text(b), Comparison);
        }

        private bool AreEqual(object a, object b)
        {
            int? c = Compare(a, b);
            return c.HasValue && c.Value == 0;
        }

        private object Order(object a, object b, Func<int, bool> test)
        {
            int? c = Compare(a, b);
            return c.HasValue && !IsNull(a) && test(c.Value);
        }

        /// <summary>
        /// SQL-style pattern: % is any run of characters, _ is one character.
        /// </summary>
        private bool Like(object value, object pattern)
        {
            if (IsNull(value) || IsNull(pattern))
            {
                return false;
            }
            var sb = new StringBuilder("^");
            foreach (char c in Text(pattern))
            {
                sb.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            }
            sb.Append('$');
            var options = RegexOptions.Singleline | (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            return Regex.IsMatch(Text(value), sb.ToString(), options);
        }
    }
}
