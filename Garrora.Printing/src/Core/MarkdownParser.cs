using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Garrora.Printing.Parse
{
    /// <summary>
    /// A piece of parsed formatted text; the layout fields are filled in when it is laid out.
    /// </summary>
    public abstract class Block
    {
        public PointF LayoutLocation { get; set; }
        public SizeF LayoutSize { get; set; }
    }

    /// <summary>
    /// A run of text in one state (bold, italic...), colour and font size offset.
    /// </summary>
    public class StateBlock : Block
    {
        public string Text { get; set; } = string.Empty;
        public MarkdownParser.eCurrentState State { get; set; }
        public Color ForeColour { get; set; } = Color.Empty;
        public Color BackColour { get; set; } = Color.Empty;
        /// <summary>
        /// Points added to the base font size; 0 keeps the base size.
        /// </summary>
        public float FontSize { get; set; }
    }

    public class NewLineBlock : Block
    {
    }

    /// <summary>
    /// An image, [Img:width|height|source] with the size in inches.
    /// </summary>
    public class ImageBlock : Block
    {
        public string Source { get; set; }
        public float WidthInch { get; set; }
        public float HeightInch { get; set; }
    }

    /// <summary>
    /// An edit or delete command for a note, [CMD:E:id/] or [CMD:D:id/].
    /// </summary>
    public class CommandBlock : Block
    {
        public enum eCommand
        {
            Edit,
            Delete
        }

        public eCommand Command { get; set; }
        public int ID { get; set; }
    }

    /// <summary>
    /// One laid-out line of blocks.
    /// </summary>
    public class Line
    {
        public List<Block> Blocks { get; set; } = new List<Block>();
        public float LineHeight { get; set; }
    }

    /// <summary>
    /// Reads the suite's formatted ("flipper") text: **bold**, *italic*, ~~strike~~, _underline_,
    /// [C:argb]..[/C] fore colour, [B:argb]..[/B] back colour, [F:n]..[/F] font size offset,
    /// leading # for headings, [Img:w|h|src] images, [CMD:E:id/] commands, a backslash escapes
    /// the next character, and line breaks.
    /// </summary>
    public class MarkdownParser
    {
        [Flags]
        public enum eCurrentState
        {
            None = 0,
            Bold = 1,
            Italic = 2,
            Underline = 4,
            UnderLine = Underline,
            Strike = 8,
            StrikeThrough = Strike
        }

        private List<Block> Blocks = new List<Block>();

        public List<Block> GetBlocks()
        {
            return Blocks;
        }

        public void Parse(string text)
        {
            Blocks = new List<Block>();
            if (string.IsNullOrEmpty(text))
                return;

            eCurrentState state = eCurrentState.None;
            var fore = new Stack<Color>();
            var back = new Stack<Color>();
            var size = new Stack<float>();
            int heading = 0;
            bool lineStart = true;
            var sb = new StringBuilder();

            void Flush()
            {
                if (sb.Length == 0) return;
                Blocks.Add(new StateBlock
                {
                    Text = sb.ToString(),
                    State = heading > 0 ? state | eCurrentState.Bold : state,
                    ForeColour = fore.Count > 0 ? fore.Peek() : Color.Empty,
                    BackColour = back.Count > 0 ? back.Peek() : Color.Empty,
                    FontSize = (size.Count > 0 ? size.Peek() : 0) + (heading > 0 ? Math.Max(0, 8 - 2 * heading) : 0)
                });
                sb.Clear();
            }

            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    sb.Append(text[i + 1]);
                    i += 2;
                    lineStart = false;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    Flush();
                    heading = 0;
                    Blocks.Add(new NewLineBlock());
                    i += (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                    lineStart = true;
                    continue;
                }
                if (c == '#')
                {
                    int n = 0;
                    while (i + n < text.Length && text[i + n] == '#') n++;
                    if (lineStart)
                    {
                        Flush();
                        heading = n;
                        i += n;
                        continue;
                    }
                    if (heading > 0 && n == heading)
                    {
                        i += n;
                        continue;
                    }
                }
                lineStart = false;
                if (c == '*')
                {
                    Flush();
                    if (i + 1 < text.Length && text[i + 1] == '*')
                    {
                        state ^= eCurrentState.Bold;
                        i += 2;
                    }
                    else
                    {
                        state ^= eCurrentState.Italic;
                        i++;
                    }
                    continue;
                }
                if (c == '~' && i + 1 < text.Length && text[i + 1] == '~')
                {
                    Flush();
                    state ^= eCurrentState.Strike;
                    i += 2;
                    continue;
                }
                if (c == '_')
                {
                    Flush();
                    state ^= eCurrentState.Underline;
                    i++;
                    continue;
                }
                if (c == '[')
                {
                    int close = text.IndexOf(']', i);
                    if (close > i && TryCode(text.Substring(i + 1, close - i - 1), fore, back, size, Flush))
                    {
                        i = close + 1;
                        continue;
                    }
                }
                sb.Append(c);
                i++;
            }
            Flush();
        }

        private bool TryCode(string code, Stack<Color> fore, Stack<Color> back, Stack<float> size, Action flush)
        {
            if (code == "/C" || code == "/B" || code == "/F")
            {
                flush();
                Stack<Color> colours = code == "/C" ? fore : code == "/B" ? back : null;
                if (colours != null && colours.Count > 0) colours.Pop();
                if (code == "/F" && size.Count > 0) size.Pop();
                return true;
            }
            if ((code.StartsWith("C:") || code.StartsWith("B:")) && int.TryParse(code.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb))
            {
                flush();
                (code[0] == 'C' ? fore : back).Push(Color.FromArgb(argb));
                return true;
            }
            if (code.StartsWith("F:") && float.TryParse(code.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out float offset))
            {
                flush();
                size.Push(offset);
                return true;
            }
            if (code.StartsWith("CMD:") && code.EndsWith("/"))
            {
                string[] parts = code.TrimEnd('/').Split(':');
                if (parts.Length == 3 && (parts[1] == "E" || parts[1] == "D") && int.TryParse(parts[2], out int id))
                {
                    flush();
                    Blocks.Add(new CommandBlock { Command = parts[1] == "E" ? CommandBlock.eCommand.Edit : CommandBlock.eCommand.Delete, ID = id });
                    return true;
                }
            }
            if (code.StartsWith("Img:"))
            {
                string[] parts = code.Substring(4).Split(new[] { '|' }, 3);
                if (parts.Length == 3 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float w)
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float h))
                {
                    flush();
                    Blocks.Add(new ImageBlock { WidthInch = w, HeightInch = h, Source = parts[2] });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text without its formatting; line breaks become Environment.NewLine.
        /// </summary>
        public static string GetPlainText(string formatted)
        {
            var parser = new MarkdownParser();
            parser.Parse(formatted);
            var sb = new StringBuilder();
            foreach (Block b in parser.GetBlocks())
            {
                if (b is StateBlock s) sb.Append(s.Text);
                else if (b is NewLineBlock) sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes blocks back as formatted text, the inverse of Parse.
        /// </summary>
        public static string GetFlipperText(List<Block> blocks)
        {
            var sb = new StringBuilder();
            foreach (Block b in blocks)
            {
                if (b is NewLineBlock)
                {
                    sb.Append(Environment.NewLine);
                }
                else if (b is ImageBlock img)
                {
                    sb.Append(string.Format(CultureInfo.InvariantCulture, "[Img:{0}|{1}|{2}]", img.WidthInch, img.HeightInch, img.Source));
                }
                else if (b is CommandBlock cmd)
                {
                    sb.Append("[CMD:").Append(cmd.Command == CommandBlock.eCommand.Edit ? "E" : "D").Append(':').Append(cmd.ID).Append("/]");
                }
                else if (b is StateBlock s)
                {
                    string open = string.Empty, close = string.Empty;
                    if (s.State.HasFlag(eCurrentState.Bold)) { open += "**"; close = "**" + close; }
                    if (s.State.HasFlag(eCurrentState.Italic)) { open += "*"; close = "*" + close; }
                    if (s.State.HasFlag(eCurrentState.Strike)) { open += "~~"; close = "~~" + close; }
                    if (s.State.HasFlag(eCurrentState.Underline)) { open += "_"; close = "_" + close; }
                    if (s.ForeColour != Color.Empty) { open += "[C:" + s.ForeColour.ToArgb() + "]"; close = "[/C]" + close; }
                    if (s.BackColour != Color.Empty) { open += "[B:" + s.BackColour.ToArgb() + "]"; close = "[/B]" + close; }
                    if (s.FontSize != 0) { open += "[F:" + s.FontSize.ToString(CultureInfo.InvariantCulture) + "]"; close = "[/F]" + close; }
                    var text = new StringBuilder();
                    foreach (char c in s.Text)
                    {
                        if (c == '*' || c == '~' || c == '_' || c == '\\' || c == '[' || c == '#') text.Append('\\');
                        text.Append(c);
                    }
                    sb.Append(open).Append(text).Append(close);
                }
            }
            return sb.ToString();
        }
    }
}
