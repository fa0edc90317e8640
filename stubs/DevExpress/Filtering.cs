// Stand-in for the DevExpress criteria language (DevExpress.Data.Filtering): the vendor library
// can't be had here. CriteriaOperator.Parse reads a filter string such as
// "(Contains([Name],'ab')) OR [Total] > 10" into a tree that ExpressionEvaluator
// (Filtering.Helpers.cs) runs against objects. Only what the project's code uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// A parsed filter expression.
    /// </summary>
    public abstract class CriteriaOperator
    {
        /// <summary>
        /// Parses a criteria string; each ? takes the next of the given parameters. An empty string
        /// gives null (no filter).
        /// </summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria))
            {
                return null;
            }
            return new CriteriaParser(criteria, parameters).ParseAll();
        }

        internal abstract object Evaluate(Helpers.CriteriaRun run, object source);
    }

    internal sealed class OperandProperty : CriteriaOperator
    {
        public readonly string PropertyName;
        public OperandProperty(string name) { PropertyName = name; }
        internal override object Evaluate(Helpers.CriteriaRun run, object source) { return run.GetProperty(source, PropertyName); }
        public override string ToString() { return "[" + PropertyName + "]"; }
    }

    internal sealed class OperandValue : CriteriaOperator
    {
        public readonly object Value;
        public OperandValue(object value) { Value = value; }
        internal override object Evaluate(Helpers.CriteriaRun run, object source) { return Value; }
        public override string ToString() { return Value is string ? "'" + ((string)Value).Replace("'", "''") + "'" : Convert.ToString(Value, CultureInfo.InvariantCulture); }
    }

    internal sealed class OperatorNode : CriteriaOperator
    {
        public readonly string Name;
        public readonly List<CriteriaOperator> Operands;
        public OperatorNode(string name, params CriteriaOperator[] operands) { Name = name; Operands = new List<CriteriaOperator>(operands); }
        public OperatorNode(string name, List<CriteriaOperator> operands) { Name = name; Operands = operands; }
        internal override object Evaluate(Helpers.CriteriaRun run, object source) { return run.Apply(this, source); }
        /// <summary>
        /// ToString writes every operator in call form, so [A] = 1 comes out as =([A], 1); the
        /// DevExpress CriteriaOperator gives infix text in the criteria language itself, which
        /// Parse can read back.
        /// </summary>
        public override string ToString() { return Name + "(" + string.Join(", ", Operands) + ")"; }
    }

    /// <summary>
    /// Reads the criteria language: [property], 'string', numbers, #date#, ?, True/False/Null,
    /// = == &lt;&gt; != &lt; &lt;= &gt; &gt;= Like, In (...), Between (a, b), Is [Not] Null, + - * / %,
    /// And/&amp;&amp;, Or/||, Not/!, and function calls such as Contains([A], 'x').
    /// </summary>
    internal sealed class CriteriaParser
    {
        private readonly string text;
        private readonly object[] parameters;
        private int pos;
        private int nextParameter;

        public CriteriaParser(string text, object[] parameters)
        {
            this.text = text;
            this.parameters = parameters ?? new object[0];
        }

        public CriteriaOperator ParseAll()
        {
            CriteriaOperator result = ParseOr();
            SkipSpace();
            if (pos < text.Length)
            {
                throw Error("unexpected '" + text[pos] + "'");
            }
            return result;
        }

        private FormatException Error(string what)
        {
            // Syntax errors throw FormatException in this stub, whereas the DevExpress parser
            // throws its own CriteriaParserException.
            return new FormatException(string.Format("Criteria \"{0}\": {1} at position {2}.", text, what, pos));
        }

        private void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        private bool TakeSymbol(string symbol)
        {
            SkipSpace();
            if (string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) == 0)
            {
                pos += symbol.Length;
                return true;
            }
            return false;
        }

        private bool TakeWord(string word)
        {
            SkipSpace();
            int end = pos + word.Length;
            if (end <= text.Length && string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (end == text.Length || !IsWordChar(text[end])))
            {
                pos = end;
                return true;
            }
            return false;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        private void Expect(string symbol)
        {
            if (!TakeSymbol(symbol))
            {
                throw Error("'" + symbol + "' expected");
            }
        }

        private CriteriaOperator ParseOr()
        {
            CriteriaOperator left = ParseAnd();
            while (TakeWord("Or") || TakeSymbol("||"))
            {
                left = new OperatorNode("Or", left, ParseAnd());
            }
            return left;
        }

        private CriteriaOperator ParseAnd()
        {
            CriteriaOperator left = ParseNot();
            while (TakeWord("And") || TakeSymbol("&&"))
            {
                left = new OperatorNode("And", left, ParseNot());
            }
            return left;
        }

        private CriteriaOperator ParseNot()
        {
            if (TakeWord("Not") || (Peek('!') && !PeekAt(1, '=') && TakeSymbol("!")))
            {
                return new OperatorNode("Not", ParseNot());
            }
            return ParseComparison();
        }

        private bool Peek(char c)
        {
            SkipSpace();
            return pos < text.Length && text[pos] == c;
        }

        private bool PeekAt(int offset, char c)
        {
            return pos + offset < text.Length && text[pos + offset] == c;
        }

        private CriteriaOperator ParseComparison()
        {
            CriteriaOperator left = ParseAdditive();
            string[] symbols = { "==", "=", "<>", "!=", "<=", ">=", "<", ">" };
            foreach (string symbol in symbols)
            {
                if (TakeSymbol(symbol))
                {
                    string name = symbol == "==" ? "=" : symbol == "!=" ? "<>" : symbol;
                    return new OperatorNode(name, left, ParseAdditive());
                }
            }
            if (TakeWord("Like"))
            {
                return new OperatorNode("Like", left, ParseAdditive());
            }
            if (TakeWord("In"))
            {
                List<CriteriaOperator> list = ParseArguments();
                list.Insert(0, left);
                return new OperatorNode("In", list);
            }
            if (TakeWord("Between"))
            {
                List<CriteriaOperator> range = ParseArguments();
                if (range.Count != 2)
                {
                    throw Error("Between takes two values");
                }
                return new OperatorNode("Between", left, range[0], range[1]);
            }
            if (TakeWord("Is"))
            {
                bool not = TakeWord("Not");
                if (!TakeWord("Null"))
                {
                    throw Error("'Null' expected");
                }
                CriteriaOperator isNull = new OperatorNode("IsNull", left);
                return not ? new OperatorNode("Not", isNull) : isNull;
            }
            return left;
        }

        private CriteriaOperator ParseAdditive()
        {
            CriteriaOperator left = ParseMultiplicative();
            while (true)
            {
                if (TakeSymbol("+"))
                {
                    left = new OperatorNode("+", left, ParseMultiplicative());
                }
                else if (TakeSymbol("-"))
                {
                    left = new OperatorNode("-", left, ParseMultiplicative());
                }
                else
                {
                    return left;
                }
            }
        }

        private CriteriaOperator ParseMultiplicative()
        {
            CriteriaOperator left = ParseUnary();
            while (true)
            {
                if (TakeSymbol("*"))
                {
                    left = new OperatorNode("*", left, ParseUnary());
                }
                else if (TakeSymbol("/"))
                {
                    left = new OperatorNode("/", left, ParseUnary());
                }
                else if (TakeSymbol("%"))
                {
                    left = new OperatorNode("%", left, ParseUnary());
                }
                else
                {
                    return left;
                }
            }
        }

        private CriteriaOperator ParseUnary()
        {
            if (TakeSymbol("-"))
            {
                return new OperatorNode("Minus", ParseUnary());
            }
            if (TakeSymbol("+"))
            {
                return ParseUnary();
            }
            return ParsePrimary();
        }

        private List<CriteriaOperator> ParseArguments()
        {
            Expect("(");
            var list = new List<CriteriaOperator>();
            if (!TakeSymbol(")"))
            {
                do
                {
                    list.Add(ParseOr());
                }
                while (TakeSymbol(","));
                Expect(")");
            }
            return list;
        }

        private CriteriaOperator ParsePrimary()
        {
            SkipSpace();
            if (pos >= text.Length)
            {
                throw Error("value expected");
            }
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                CriteriaOperator inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (c == '[')
            {
                int end = text.IndexOf(']', pos + 1);
                if (end < 0)
                {
                    throw Error("']' expected");
                }
                string name = text.Substring(pos + 1, end - pos - 1).Trim();
                pos = end + 1;
                return new OperandProperty(name);
            }
            if (c == '\'')
            {
                return new OperandValue(ReadString());
            }
            if (c == '#')
            {
                int end = text.IndexOf('#', pos + 1);
                if (end < 0)
                {
                    throw Error("'#' expected");
                }
                string date = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return new OperandValue(DateTime.Parse(date, CultureInfo.InvariantCulture));
            }
            if (c == '?')
            {
                pos++;
                if (nextParameter >= parameters.Length)
                {
                    throw Error("no value given for '?'");
                }
                return new OperandValue(parameters[nextParameter++]);
            }
            if (char.IsDigit(c) || (c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1])))
            {
                return new OperandValue(ReadNumber());
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < text.Length && (IsWordChar(text[pos]) || text[pos] == '.'))
                {
                    pos++;
                }
                string word = text.Substring(start, pos - start);
                if (Peek('('))
                {
                    return new OperatorNode(word, ParseArguments());
                }
                switch (word.ToLowerInvariant())
                {
                    case "true": return new OperandValue(true);
                    case "false": return new OperandValue(false);
                    case "null": return new OperandValue(null);
                }
                // A bare name is a property, as [name] is.
                return new OperandProperty(word);
            }
            throw Error("unexpected '" + c + "'");
        }

        private string ReadString()
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= text.Length)
                {
                    throw Error("unclosed string");
                }
                if (text[pos] == '\'')
                {
                    if (PeekAt(1, '\''))
                    {
                        sb.Append('\'');
                        pos += 2;
                        continue;
                    }
                    pos++;
                    return sb.ToString();
                }
                sb.Append(text[pos++]);
            }
        }

        private object ReadNumber()
        {
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                pos++;
            }
            string digits = text.Substring(start, pos - start);
            char suffix = pos < text.Length ? char.ToLowerInvariant(text[pos]) : '\0';
            if (suffix == 'm') { pos++; return decimal.Parse(digits, CultureInfo.InvariantCulture); }
            if (suffix == 'f') { pos++; return float.Parse(digits, CultureInfo.InvariantCulture); }
            if (suffix == 'l') { pos++; return long.Parse(digits, CultureInfo.InvariantCulture); }
            if (digits.Contains("."))
            {
                return double.Parse(digits, CultureInfo.InvariantCulture);
            }
            long value = long.Parse(digits, CultureInfo.InvariantCulture);
            if (value <= int.MaxValue)
            {
                return (int)value;
            }
            return value;
        }
    }
}
