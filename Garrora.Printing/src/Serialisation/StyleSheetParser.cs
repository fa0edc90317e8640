/*
 * Holds stylesheet text, either given directly or built by joining the ToStyle output of every
 * style in a DocumentOutline. Parse stores new text and uses a regex to split it into blocks, each
 * starting at a dot and ending at the next closing brace. ProcessBlock looks up a StyleComponent
 * on Document by the block's selector text and adds one when none exists. It therefore needs an
 * instance created from a document, since the string constructor leaves Document null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Components;

namespace Garrora.Printing.Serialisation
{
    public class StyleSheetParser
    {
        public DocumentOutline Document { get; private set; }
        public string Style { get { return _styles; } }

        public StyleSheetParser(string styles)
        {
            _styles = styles;
        }
        public StyleSheetParser(DocumentOutline document)
        {
            Document = document;
            // Concatenates with no separator, so each ToStyle result supplies its own delimiters.
            foreach(var s in document.Styles)
            {
                _styles += s.ToStyle();
            }


        }

        public void Parse(string styles)
        {
            _styles = styles;
            List<string> _stylesStrings = new List<string> { };

            if (_styles.Length > 0)
            {
                // Example: ".a{colour:red;}.b{font:x}" yields ".a{colour:red;}" and ".b{font:x}";
                // any text before the first dot or between blocks is dropped.
                string regexPattern = @"(\.([^}])*})";

                foreach (Match m in Regex.Matches(_styles, regexPattern))
                    _stylesStrings.Add(m.Value);
            }

        }

        const char STYLE_ITEM_DELIM = ';';
        const char STYLE_START_DELIM = '.';
        const char STYLE_ITEM_CLOSE_DELIM = '}';
        const char STYLE_ITEM_OPEN_DELIM = '{';
        const char STYLE_ITEM_VALUE_DELIM = ':';
        List<ParseError> _ParseErrors = new List<ParseError>();
        List<Style> _ParsedStyles = new List<Style>();

        /// <summary>
        /// Characters that separate the selector, the body, the items and each name/value pair in
        /// the style syntax.
        /// </summary>
        char[] delims = { STYLE_ITEM_DELIM, STYLE_START_DELIM, STYLE_ITEM_CLOSE_DELIM, STYLE_ITEM_OPEN_DELIM, STYLE_ITEM_VALUE_DELIM };
        /// <summary>
        /// Style property names such as colour or border-top, each written before a ':' and its
        /// value.
        /// </summary>
        string[] tokens = {"colour", "back-colour" , "border-top", "border-right", "border-bottom", "border-left", "border", "font", "font-size", "font-style", "line-width"};

        string _styles = string.Empty;

        void ProcessBlock(string block)
        {
            StyleComponent sc = null;
            // Matches from the dot through the first opening brace, so the class key keeps the
            // brace: ".title{...}" gives ".title{".
            string regexPattern = @"(\.([^{])*{)";


            if ( Regex.IsMatch(block,regexPattern))
            {

                var m = (Regex.Match(block, regexPattern));


                

                // Finds the style by comparing against that same brace-ending text, so a second
                // block for the same selector reuses the existing style instead of adding another.
                sc = Document.Styles.Find(o => o.Class == m.Value);

                if (sc == null)
                {
                    sc = new StyleComponent();
                    sc.Class = m.Value;
                    Document.AddStyle(sc);
                }
                ProcessStyle(sc, block);
            }      
        }
       
        void ProcessStyle(StyleComponent sc, string blockData)
        {

            // Requires a braced body, from an opening brace to the next closing brace, before any
            // style content is handled.
            string regexPattern = @"({([^}])*})";


            if (Regex.IsMatch(blockData, regexPattern))
            {
                blockData.Replace('{', ' ').Replace('}', ' ').Replace('\r', ' ').Replace('\n', ' ');

                 

            }
        }

        public void Write()
        {

        }

    }


    /// <summary>
    /// Position and message of a problem found in stylesheet text.
    /// </summary>
    public class ParseError
    {
        public int Line { get; set; }
        public int Coloumn { get; set; }
        public string Message { get; set; }
    }


    /// <summary>
    /// A named style and its list of property/value items.
    /// </summary>
    public class Style
    {
        public string Name { get; set; }
        public List<StyleItem> StyleItems { get; set; }
    }

    /// <summary>
    /// One property of a style and its value as written in the stylesheet.
    /// </summary>
    public class StyleItem
    {
        public string Style { get; set; }
        public string Value { get; set; }
    }

}
