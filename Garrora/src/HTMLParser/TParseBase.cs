using System.Text;

namespace Garrora.HTMLParser
{
	/// <summary>
	/// Reads a source text one character at a time, and the name="value" attributes of a tag
	/// into the attribute list it is. THTMLParser builds tags on it.
	/// </summary>
	public class TParseBase : TAttributeList
	{
		private string _source = "";
		private int _idx;

		/// <summary>
		/// The name of the tag read last.
		/// </summary>
		protected string _currParseTag = "";

		/// <summary>
		/// The attribute being read: its name, its value (null when it has none) and the quote
		/// character around the value ('\0' when unquoted).
		/// </summary>
		public string ParseName { get; set; }
		public string ParseValue { get; set; }
		public char ParseDelimiter { get; set; }

		/// <summary>
		/// Setting the text starts reading it from the beginning.
		/// </summary>
		public string Source
		{
			get { return this._source; }
			set
			{
				this._source = value ?? "";
				this._idx = 0;
			}
		}

		public bool EOF()
		{
			return this._idx >= this._source.Length;
		}

		public static bool IsWhitespace(char ch)
		{
			return ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n';
		}

		/// <summary>
		/// The character at the reading position, or '\0' past the end.
		/// </summary>
		public char GetCurrentChar()
		{
			return GetCurrentChar(0);
		}

		/// <summary>
		/// The character the given distance ahead of the reading position, or '\0' past the end.
		/// </summary>
		public char GetCurrentChar(int peek)
		{
			int at = this._idx + peek;
			return at < this._source.Length ? this._source[at] : '\0';
		}

		public void Advance()
		{
			if (this._idx < this._source.Length)
			{
				this._idx++;
			}
		}

		/// <summary>
		/// The character at the reading position, moving past it.
		/// </summary>
		public char AdvanceCurrentChar()
		{
			char ch = GetCurrentChar();
			Advance();
			return ch;
		}

		public void EatWhitespace()
		{
			while (!EOF() && IsWhitespace(GetCurrentChar()))
			{
				Advance();
			}
		}

		/// <summary>
		/// Reads an attribute name up to whitespace, '=' or '&gt;'.
		/// </summary>
		protected void ParseAttributeName()
		{
			EatWhitespace();
			StringBuilder name = new StringBuilder();
			while (!EOF() && !IsWhitespace(GetCurrentChar()) && GetCurrentChar() != '=' && GetCurrentChar() != '>')
			{
				name.Append(AdvanceCurrentChar());
			}
			// A stray character that can't start a name is skipped, so the tag's loop moves on.
			if (name.Length == 0 && !EOF() && GetCurrentChar() != '=' && GetCurrentChar() != '>')
			{
				Advance();
			}
			this.ParseName = name.ToString();
			EatWhitespace();
		}

		/// <summary>
		/// Reads "=value", "='value'" or "=\"value\"" after a name. Without '=' the attribute has
		/// no value.
		/// </summary>
		protected void ParseAttributeValue()
		{
			if (GetCurrentChar() != '=')
			{
				this.ParseValue = null;
				return;
			}
			Advance();
			EatWhitespace();
			StringBuilder value = new StringBuilder();
			char quote = GetCurrentChar();
			if (quote == '"' || quote == '\'')
			{
				this.ParseDelimiter = quote;
				Advance();
				while (!EOF() && GetCurrentChar() != quote)
				{
					value.Append(AdvanceCurrentChar());
				}
				Advance();
			}
			else
			{
				while (!EOF() && !IsWhitespace(GetCurrentChar()) && GetCurrentChar() != '>')
				{
					value.Append(AdvanceCurrentChar());
				}
			}
			this.ParseValue = value.ToString();
			EatWhitespace();
		}

		/// <summary>
		/// Adds the attribute just read to the list.
		/// </summary>
		protected void AddAttribute()
		{
			if (!string.IsNullOrEmpty(this.ParseName))
			{
				Add(new TAttribute(this.ParseName, this.ParseValue, this.ParseDelimiter));
			}
		}
	}
}
