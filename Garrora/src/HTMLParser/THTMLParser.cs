/*
 * Turns HTML source into parse results one step at a time: Parse either returns a text character
 * or returns '\0' to report that a whole tag has just been read. ParseTag fills the inherited
 * current tag name and attribute list, and GetTag copies them out while BuildTag turns them back
 * into tag text. Both must be called after Parse returns '\0' and before the next call, because
 * each ParseTag clears that state first. A comment is kept as a single tag whose name holds the
 * comment text.
 */
using System;
using System.Text;

namespace Garrora.HTMLParser
{
public class THTMLParser : TParseBase
{
        /// <summary>
        /// Copies are needed because the next ParseTag clears the shared attributes; the result's
        /// Name is the tag name and its Value starts empty, ready for callers to append the text
        /// that follows the tag.
        /// </summary>
        public TAttributeList GetTag()
        {
            TAttributeList attributes = new TAttributeList();
            attributes.Name = this._currParseTag;
            foreach (TAttribute a in this.AttributeList)
            {
                attributes.Add((TAttribute)a.Clone());
            }
            return attributes;
        }


        /// <summary>
        /// Rebuilds tag text from the current state, e.g. name "a" with attribute id, value 1 and
        /// delimiter '"' gives &lt;a id="1"&gt;; an attribute with a null Value is written as its
        /// name alone, wrapped in the delimiter when one is set. The loop ends at the first index
        /// where the indexer returns null.
        /// </summary>
        public string BuildTag()
        {
            StringBuilder strTag = new StringBuilder();
            strTag.Append("<");
            strTag.Append(this._currParseTag);
            int i = 0;
            while (this[i] != null)
            {
                strTag.Append(" ");
                if (this[i].Value == null)
                {
                    if (this[i].Delimiter != '\0')
                    {
                        strTag.Append(this[i].Delimiter);
                    }
                    strTag.Append(this[i].Name);
                    if (this[i].Delimiter != '\0')
                    {
                        strTag.Append(this[i].Delimiter);
                    }
                }
                else
                {
                    strTag.Append(this[i].Name);
                    if (this[i].Value != null)
                    {
                        strTag.Append("=");
                        if (this[i].Delimiter != '\0')
                        {
                            strTag.Append(this[i].Delimiter);
                        }
                        strTag.Append(this[i].Value);
                        if (this[i].Delimiter != '\0')
                        {
                            strTag.Append(this[i].Delimiter);
                        }
                    }
                }
                i++;
            }
            strTag.Append(">");
            return strTag.ToString();
        }

        protected void ParseTag()
        {
            this._currParseTag = "";
            StringBuilder strName = new StringBuilder();
            this.Clear();
            //Look for comment
            if (GetCurrentChar() == '!' && GetCurrentChar(1) == '-' && GetCurrentChar(2) == '-')
            {
                while (!EOF())
                {
                    if ((GetCurrentChar() == '-') && (GetCurrentChar(1) == '-') && (GetCurrentChar(2) == '>'))
                    {
                        break;
                    }
                    if (GetCurrentChar() != '\r') strName.Append(GetCurrentChar());
                    Advance();
                }
                strName.Append("--");
                this._currParseTag = strName.ToString();
                // These three calls step over the "-->" that ended the loop.
                Advance();
                Advance();
                Advance();
                this.ParseDelimiter = '\0';

                return;
            }

            // The tag name runs to the first whitespace or '>', so a closing tag gets a name such
            // as "/p" and "<br/>" gets "br/".
            while (!EOF() && (!IsWhitespace(GetCurrentChar()) && GetCurrentChar() != '>'))
            {
                strName.Append(GetCurrentChar());
                Advance();
            }

            this._currParseTag = strName.ToString();
            this.EatWhitespace();

            // Each pass reads one attribute from fresh name, value and delimiter state and adds
            // it; a '>' right after a name means that attribute has no value.
            while (GetCurrentChar() != '>')
            {
                this.ParseName = "";
                this.ParseValue = "";
                this.ParseDelimiter = '\0';

                this.ParseAttributeName();
                //Attribute with no value
                if ((this.GetCurrentChar() == '>') || this.EOF())
                {
                    this.AddAttribute();
                    break;
                }

                this.ParseAttributeValue();
                this.AddAttribute();
            }

            Advance();
        }


		/// <summary>
		/// Only a '&lt;' followed by a letter, '!' or '/' starts a tag, and then '\0' is returned
		/// as the tag signal; otherwise the result of AdvanceCurrentChar is returned as text.
		/// </summary>
		public char Parse()
		{	
			if (GetCurrentChar() == '<')
			{
				Advance();
				if (((Char.ToUpper(GetCurrentChar()) >=  'A') && (Char.ToUpper(GetCurrentChar()) <=  'Z')) 
					|| GetCurrentChar() == '!'
					|| GetCurrentChar() == '/')
				{
					ParseTag();
					return '\0';
				}
				else
				{
					//The < was a text character
					return AdvanceCurrentChar();
				}
			}
			else
			{
				//Plain text, not a tag
				return AdvanceCurrentChar();
			}
		}
	}
}
