// Stand-in for the Microsoft Graph v4 client: the $filter expressions the store answers
// (eq ne gt ge lt le, and or not, parentheses, property paths, any() lambdas over collections).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Microsoft.Graph
{
    internal static class ODataFilter
    {
        private class Scope
        {
            public object It;
            public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public Func<Entity, string, IEnumerable<Entity>> Navigation;
        }

        private class Parser
        {
            private readonly List<string> _tokens;
            private int _pos;

            public Parser(List<string> tokens) { _tokens = tokens; }

            private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;
            private bool Is(string word) => string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase);
            private string Next() => _tokens[_pos++];

            public Func<Scope, bool> ParseAll()
            {
                Func<Scope, bool> result = Or();
                if (Peek != null)
                    throw ServiceException.BadRequest("Invalid filter clause near '" + Peek + "'");
                return result;
            }

            private Func<Scope, bool> Or()
            {
                Func<Scope, bool> left = And();
                while (Is("or"))
                {
                    Next();
                    Func<Scope, bool> l = left, r = And();
                    left = s => l(s) || r(s);
                }
                return left;
            }

            private Func<Scope, bool> And()
            {
                Func<Scope, bool> left = Not();
                while (Is("and"))
                {
                    Next();
                    Func<Scope, bool> l = left, r = Not();
                    left = s => l(s) && r(s);
                }
                return left;
            }

            private Func<Scope, bool> Not()
            {
                if (Is("not"))
                {
                    Next();
                    Func<Scope, bool> inner = Not();
                    return s => !inner(s);
                }
                return Primary();
            }

            private Func<Scope, bool> Primary()
            {
                if (Peek == "(")
                {
                    Next();
                    Func<Scope, bool> inner = Or();
                    Expect(")");
                    return inner;
                }
                Func<Scope, object> left = Operand();
                string op = Peek?.ToLowerInvariant();
                if (op == "eq" || op == "ne" || op == "gt" || op == "ge" || op == "lt" || op == "le")
                {
                    Next();
                    Func<Scope, object> right = Operand();
                    return s => Compare(left(s), right(s), op);
                }
                // An operand with no comparison after it counts as true only when it resolves to
                // boolean true, and anything else is simply false, whereas the Graph service
                // rejects a $filter that does not evaluate to a boolean.
                return s => left(s) is bool b && b;
            }

            private void Expect(string token)
            {
                if (Peek != token)
                    throw ServiceException.BadRequest("Invalid filter clause: expected '" + token + "'");
                Next();
            }

            private Func<Scope, object> Operand()
            {
                string token = Next();
                if (token.StartsWith("'"))
                {
                    string text = token.Substring(1, token.Length - 2).Replace("''", "'");
                    return s => text;
                }
                if (token.Equals("null", StringComparison.OrdinalIgnoreCase))
                    return s => null;
                if (token.Equals("true", StringComparison.OrdinalIgnoreCase) || token.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    bool value = token.Equals("true", StringComparison.OrdinalIgnoreCase);
                    return s => value;
                }
                if (char.IsDigit(token[0]) || token[0] == '-')
                {
                    if (DateTimeOffset.TryParse(token, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset when) && token.Contains("-"))
                        return s => when;
                    double number = double.Parse(token, CultureInfo.InvariantCulture);
                    return s => number;
                }
                if (token.EndsWith("/any", StringComparison.OrdinalIgnoreCase) || token.EndsWith("/all", StringComparison.OrdinalIgnoreCase))
                {
                    bool any = token.EndsWith("/any", StringComparison.OrdinalIgnoreCase);
                    string path = token.Substring(0, token.Length - 4);
                    Expect("(");
                    string variable = Next();
                    Expect(":");
                    Func<Scope, bool> body = Or();
                    Expect(")");
                    return s =>
                    {
                        IEnumerable items = Resolve(s, path) as IEnumerable;
                        if (items == null || items is string)
                            return false;
                        Func<object, bool> test = item =>
                        {
                            Scope inner = new Scope { It = s.It, Navigation = s.Navigation };
                            foreach (KeyValuePair<string, object> v in s.Vars)
                                inner.Vars[v.Key] = v.Value;
                            inner.Vars[variable] = item;
                            return body(inner);
                        };
                        return any ? items.Cast<object>().Any(test) : items.Cast<object>().All(test);
                    };
                }
                return s => Resolve(s, token);
            }
        }

        public static Func<object, bool> Parse(string filter, Func<Entity, string, IEnumerable<Entity>> navigation)
        {
            Func<Scope, bool> test = new Parser(Tokenize(filter)).ParseAll();
            return o => test(new Scope { It = o, Navigation = navigation });
        }

        /// <summary>The value at a property path of an entity (for $orderby).</summary>
        public static object Value(object entity, string path, Func<Entity, string, IEnumerable<Entity>> navigation)
        {
            return Resolve(new Scope { It = entity, Navigation = navigation }, path);
        }

        public static readonly IComparer<object> Comparer = Comparer<object>.Create((a, b) => Order(a, b) ?? 0);

        private static List<string> Tokenize(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c) || c == '+')
                {
                    i++;
                    continue;
                }
                if (c == '(' || c == ')' || c == ',' || c == ':')
                {
                    tokens.Add(c.ToString());
                    i++;
                    continue;
                }
                if (c == '\'')
                {
                    StringBuilder s = new StringBuilder("'");
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'' && i + 1 < text.Length && text[i + 1] == '\'')
                        {
                            s.Append("''");
                            i += 2;
                            continue;
                        }
                        if (text[i] == '\'')
                            break;
                        s.Append(text[i++]);
                    }
                    i++;
                    tokens.Add(s.Append('\'').ToString());
                    continue;
                }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '(' && text[i] != ')' && text[i] != ',' && text[i] != '\''
                       && !(text[i] == '+' && !char.IsDigit(text[start]))
                       && !(text[i] == ':' && !(i + 1 < text.Length && char.IsDigit(text[i + 1]))))
                    i++;
                tokens.Add(text.Substring(start, i - start));
            }
            return tokens;
        }

        /// <summary>Splits at separators that are outside parentheses and quotes.</summary>
        public static IEnumerable<string> SplitTopLevel(string text, char separator = ',')
        {
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (start < text.Length)
                yield return text.Substring(start);
        }

        private static object Resolve(Scope scope, string path)
        {
            string[] parts = path.Split('/');
            object current;
            int i = 0;
            if (scope.Vars.TryGetValue(parts[0], out object bound))
            {
                current = bound;
                i = 1;
            }
            else
                current = scope.It;
            for (; i < parts.Length && current != null; i++)
                current = Member(scope, current, parts[i]);
            return current;
        }

        private static object Member(Scope scope, object target, string name)
        {
            if (target is IDictionary<string, object> dictionary)
                return dictionary.TryGetValue(name, out object v) ? v : null;
            PropertyInfo property = target.GetType().GetProperties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && p.GetIndexParameters().Length == 0);
            if (property == null)
            {
                if (target is Entity entity && entity.AdditionalData.TryGetValue(name, out object extra))
                    return extra;
                // A name that is neither a property nor an AdditionalData key yields null here, so
                // a filter on it just fails to match, while the Graph service answers a $filter on
                // an unknown property with a 400 error.
                return null;
            }
            object value = property.GetValue(target);
            if (value == null && target is Entity owner && typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string)
                && typeof(Entity).IsAssignableFrom(property.PropertyType.GetInterfaces().Concat(new[] { property.PropertyType }).Where(t => t.IsGenericType).Select(t => t.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object)))
                value = scope.Navigation?.Invoke(owner, char.ToLowerInvariant(name[0]) + name.Substring(1));
            return value;
        }

        private static bool Compare(object left, object right, string op)
        {
            if (op == "eq" || op == "ne")
            {
                bool equal = left == null || right == null ? left == null && right == null : Order(left, right) == 0;
                return op == "eq" ? equal : !equal;
            }
            int? order = Order(left, right);
            if (order == null)
                return false;
            switch (op)
            {
                case "gt": return order > 0;
                case "ge": return order >= 0;
                case "lt": return order < 0;
                default: return order <= 0;
            }
        }

        private static int? Order(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null ? 0 : (int?)null;
            if (a is Enum) a = a.ToString();
            if (b is Enum) b = b.ToString();
            if (a is DateTimeOffset || b is DateTimeOffset || a is DateTime || b is DateTime)
            {
                DateTimeOffset? x = AsDate(a), y = AsDate(b);
                if (x == null || y == null)
                    return null;
                return x.Value.CompareTo(y.Value);
            }
            if (a is bool ba && b is bool bb)
                return ba.CompareTo(bb);
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object o) => o is int || o is long || o is double || o is float || o is decimal || o is short;

        private static DateTimeOffset? AsDate(object o)
        {
            if (o is DateTimeOffset d) return d;
            if (o is DateTime dt) return new DateTimeOffset(DateTime.SpecifyKind(dt, dt.Kind == DateTimeKind.Unspecified ? DateTimeKind.Utc : dt.Kind));
            if (DateTimeOffset.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed))
                return parsed;
            return null;
        }
    }
}
