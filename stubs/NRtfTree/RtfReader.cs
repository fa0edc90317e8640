// Stand-in for the NRtfTree library's event-driven RTF reader (Net.Sgoliver.NRtfTree.Core): the
// library isn't served here. RtfReader reads RTF text and reports groups, keywords, control
// symbols and text to a SarParser, which the caller derives from. Only what the project's code
// uses.
using System;
using System.Globalization;
using System.Text;

namespace Net.Sgoliver.NRtfTree.Core
{
    /// <summary>
    /// Receives the parts of an RTF document in reading order.
    /// </summary>
    public abstract class SarParser
    {
        public abstract void StartRtfDocument();
        public abstract void EndRtfDocument();
        public abstract void StartRtfGroup();
        public abstract void EndRtfGroup();
        /// <summary>A control symbol: a backslash and one character that is not a letter.</summary>
        public abstract void RtfControl(string key, bool hasParam, int param);
        /// <summary>A control word such as \b, \fs24 or \cf-1.</summary>
        public abstract void RtfKeyword(string key, bool hasParam, int param);
        public abstract void RtfText(string text);
    }

    public class RtfReader
    {
        private readonly SarParser parser;
        private string rtf = "";

        public RtfReader(SarParser parser)
        {
            if (parser == null)
            {
                throw new ArgumentNullException("parser");
            }
            this.parser = parser;
        }

        public int LoadRtfText(string text)
        {
            rtf = text ?? "";
            return 0;
        }

        public int LoadRtfFile(string path)
        {
            rtf = System.IO.File.ReadAllText(path, Encoding.Default);
            return 0;
        }

        /// <summary>
        /// Reads the loaded text from start to end. Escaped braces and backslashes and \'hh
        /// characters (code page 1252) are reported as text; line breaks in the source are not
        /// text.
        /// </summary>
        public void Parse()
        {
            var text = new StringBuilder();
            Action flush = () =>
            {
                if (text.Length > 0)
                {
                    parser.RtfText(text.ToString());
                    text.Clear();
                }
            };

            parser.StartRtfDocument();
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    flush();
                    parser.StartRtfGroup();
                    i++;
                }
                else if (c == '}')
                {
                    flush();
                    parser.EndRtfGroup();
                    i++;
                }
                else if (c == '\r' || c == '\n')
                {
                    i++;
                }
                else if (c != '\\')
                {
                    text.Append(c);
                    i++;
                }
                else if (i + 1 >= rtf.Length)
                {
                    i++;
                }
                else if (char.IsLetter(rtf[i + 1]))
                {
                    flush();
                    int start = ++i;
                    while (i < rtf.Length && char.IsLetter(rtf[i]))
                    {
                        i++;
                    }
                    string key = rtf.Substring(start, i - start);
                    int numberStart = i;
                    if (i < rtf.Length && rtf[i] == '-')
                    {
                        i++;
                    }
                    while (i < rtf.Length && char.IsDigit(rtf[i]))
                    {
                        i++;
                    }
                    bool hasParam = i > numberStart && rtf.Substring(numberStart, i - numberStart) != "-";
                    int param = 0;
                    if (hasParam)
                    {
                        int.TryParse(rtf.Substring(numberStart, i - numberStart), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out param);
                    }
                    else
                    {
                        i = numberStart;
                    }
                    // A space ends a control word and belongs to it.
                    if (i < rtf.Length && rtf[i] == ' ')
                    {
                        i++;
                    }
                    parser.RtfKeyword(key, hasParam, param);
                }
                else
                {
                    char symbol = rtf[i + 1];
                    i += 2;
                    if (symbol == '\\' || symbol == '{' || symbol == '}')
                    {
                        text.Append(symbol);
                    }
                    else if (symbol == '\'' && i + 2 <= rtf.Length)
                    {
                        int code;
                        if (int.TryParse(rtf.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            text.Append(Encoding.GetEncoding(1252).GetString(new[] { (byte)code }));
                        }
                        i += 2;
                    }
                    else if (symbol == '\r' || symbol == '\n')
                    {
                        flush();
                        parser.RtfKeyword("par", false, 0);
                    }
                    else
                    {
                        flush();
                        parser.RtfControl(symbol.ToString(), false, 0);
                    }
                }
            }
            flush();
            parser.EndRtfDocument();
        }
    }
}
