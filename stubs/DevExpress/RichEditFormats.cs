// Stand-in for the DevExpress rich text HTML and RTF converters: the vendor library can't be had
// here. HTML: formatting tags (b, i, u, s, font, span styles), links, images, paragraphs,
// headings and lists in; paragraphs, headings and lists with inline CSS out. RTF: plain RTF with
// font and colour tables, character formatting, HYPERLINK and INCLUDEPICTURE fields, and list
// and style markers in ignorable destinations, read back by the same reader.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit.Export;
using DevExpress.XtraRichEdit.Export.Html;

namespace DevExpress.XtraRichEdit.API.Native
{
    internal static class HtmlFormat
    {
        private static readonly Regex Attribute = new Regex(@"([\w-]+)\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.Compiled);

        private class ListState
        {
            public int Index;
        }

        /// <summary>
        /// Inserts the HTML at the position (the end of the text when it is the last one).
        /// </summary>
        public static void Import(Document document, string html, int position)
        {
            var atoms = new List<Atom>();
            var formats = new Stack<CharFormat>();
            formats.Push(document.DefaultFormat());
            var tagsOpened = new Stack<string>();
            var lists = new Stack<ListState>();
            ParagraphStyle pendingStyle = null;
            int pendingList = -1, pendingLevel = 0;
            bool paragraphHasContent = false;
            int skipDepth = 0;

            Action endParagraph = () =>
            {
                Atom mark = document.NewMark(null);
                if (pendingStyle != null) mark.Style = pendingStyle;
                mark.NumberingListIndex = pendingList;
                mark.ListLevel = pendingLevel;
                atoms.Add(mark);
                paragraphHasContent = false;
            };
            Action<string> addText = text =>
            {
                if (skipDepth > 0) return;
                text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(text, @"\s+", " ")), "\u00a0", " ");
                if (!paragraphHasContent) text = text.TrimStart();
                if (text.Length == 0) return;
                foreach (char c in text) atoms.Add(new Atom { Ch = c, Format = formats.Peek().Clone() });
                paragraphHasContent = true;
            };

            int i = 0;
            while (i < html.Length)
            {
                int lt = html.IndexOf('<', i);
                if (lt < 0)
                {
                    addText(html.Substring(i));
                    break;
                }
                if (lt > i) addText(html.Substring(i, lt - i));
                if (string.CompareOrdinal(html, lt, "<!--", 0, 4) == 0)
                {
                    int endComment = html.IndexOf("-->", lt, StringComparison.Ordinal);
                    i = endComment < 0 ? html.Length : endComment + 3;
                    continue;
                }
                int gt = html.IndexOf('>', lt);
                if (gt < 0) { addText(html.Substring(lt)); break; }
                string tag = html.Substring(lt + 1, gt - lt - 1).Trim();
                i = gt + 1;
                bool closing = tag.StartsWith("/");
                string body = closing ? tag.Substring(1) : tag.TrimEnd('/');
                Match nameMatch = Regex.Match(body, @"^[A-Za-z][\w:-]*");
                if (!nameMatch.Success) continue;
                string name = nameMatch.Value.ToLowerInvariant();
                var attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in Attribute.Matches(body.Substring(name.Length)))
                {
                    attrs[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.Trim('"', '\''));
                }

                // Everything inside style, script, head and title is dropped, so rules in a style
                // element and class attributes never format text in this stub; only inline style
                // attributes and b, i, u, s, font and a tags do.
                if (name == "style" || name == "script" || name == "head" || name == "title")
                {
                    skipDepth += closing ? -1 : 1;
                    skipDepth = Math.Max(0, skipDepth);
                    continue;
                }
                // A tr only ends a paragraph here; cells become plain text in paragraphs and no
                // table is built, unlike the DevExpress HTML importer, which imports tables.
                bool block = name == "p" || name == "div" || name == "li" || name == "tr" || Regex.IsMatch(name, "^h[1-6]$");
                if (name == "br")
                {
                    endParagraph();
                    continue;
                }
                if (name == "ul" || name == "ol")
                {
                    if (closing)
                    {
                        if (lists.Count > 0) lists.Pop();
                    }
                    else
                    {
                        AbstractNumberingList abstractList = document.AbstractNumberingLists.Add();
                        abstractList.NumberingType = name == "ul" ? NumberingType.Bullet : NumberingType.Simple;
                        NumberingList list = document.NumberingLists.Add(document.AbstractNumberingLists.Count - 1);
                        lists.Push(new ListState { Index = list.Index });
                    }
                    continue;
                }
                if (block)
                {
                    if (paragraphHasContent) endParagraph();
                    if (closing)
                    {
                        pendingStyle = null;
                        pendingList = -1;
                        pendingLevel = 0;
                    }
                    else
                    {
                        if (name[0] == 'h')
                        {
                            int level = name[1] - '0';
                            string styleName = "garrora heading " + level;
                            pendingStyle = document.ParagraphStyles[styleName];
                            if (pendingStyle == null)
                            {
                                pendingStyle = new ParagraphStyle { Name = styleName, OutlineLevel = level };
                                document.ParagraphStyles.Add(pendingStyle);
                            }
                        }
                        if (name == "li" && lists.Count > 0)
                        {
                            pendingList = lists.Peek().Index;
                            pendingLevel = lists.Count - 1;
                        }
                    }
                }
                if (name == "img" && !closing)
                {
                    if (skipDepth > 0) continue;
                    string src;
                    attrs.TryGetValue("src", out src);
                    var atom = new Atom { IsImage = true, ImageUri = src, Format = formats.Peek().Clone() };
                    float w = Pixels(attrs, "width"), h = Pixels(attrs, "height");
                    atom.ImageSize = new SizeF(w * 300f / 96f, h * 300f / 96f);
                    atoms.Add(atom);
                    paragraphHasContent = true;
                    continue;
                }
                bool formatting = name == "b" || name == "strong" || name == "i" || name == "em" || name == "u" || name == "s"
                    || name == "strike" || name == "del" || name == "font" || name == "span" || name == "a" || block;
                if (!formatting || tag.EndsWith("/")) continue;
                if (closing)
                {
                    // close up to the matching tag
                    if (tagsOpened.Contains(name))
                    {
                        while (tagsOpened.Count > 0)
                        {
                            string open = tagsOpened.Pop();
                            formats.Pop();
                            if (open == name) break;
                        }
                    }
                    continue;
                }
                CharFormat f = formats.Peek().Clone();
                switch (name)
                {
                    case "b": case "strong": f.Bold = true; break;
                    case "i": case "em": f.Italic = true; break;
                    case "u": f.Underline = UnderlineType.Single; break;
                    case "s": case "strike": case "del": f.Strikeout = StrikeoutType.Single; break;
                    case "a":
                        string href;
                        if (attrs.TryGetValue("href", out href)) f.HyperlinkUri = href;
                        break;
                    case "font":
                        string color, face;
                        if (attrs.TryGetValue("color", out color)) f.ForeColor = ParseColor(color, f.ForeColor);
                        if (attrs.TryGetValue("face", out face)) f.FontName = face.Split(',')[0].Trim();
                        break;
                }
                string style;
                if (attrs.TryGetValue("style", out style)) ApplyCss(f, style);
                formats.Push(f);
                tagsOpened.Push(name);
            }

            int at = Math.Max(0, Math.Min(position, document.Atoms.Count - 1));
            // HTML that ends with a paragraph makes the document's last paragraph that one
            Atom finalMark = document.Atoms[document.Atoms.Count - 1];
            if (at == document.Atoms.Count - 1 && atoms.Count > 0 && atoms[atoms.Count - 1].IsParagraphMark)
            {
                Atom lastMark = atoms[atoms.Count - 1];
                atoms.RemoveAt(atoms.Count - 1);
                finalMark.Style = lastMark.Style;
                finalMark.NumberingListIndex = lastMark.NumberingListIndex;
                finalMark.ListLevel = lastMark.ListLevel;
            }
            document.Atoms.InsertRange(at, atoms);
        }

        private static float Pixels(Dictionary<string, string> attrs, string name)
        {
            string value;
            float result;
            return attrs.TryGetValue(name, out value) && float.TryParse(Regex.Match(value, @"[\d.]+").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
        }

        private static void ApplyCss(CharFormat f, string css)
        {
            foreach (string declaration in css.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0) continue;
                string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = declaration.Substring(colon + 1).Trim();
                string lower = value.ToLowerInvariant();
                switch (property)
                {
                    case "font-weight": f.Bold = lower == "bold" || lower == "bolder" || (lower.Length > 0 && char.IsDigit(lower[0]) && int.Parse(Regex.Match(lower, @"\d+").Value) >= 600); break;
                    case "font-style": f.Italic = lower == "italic" || lower == "oblique"; break;
                    case "text-decoration":
                    case "text-decoration-line":
                        if (lower.Contains("underline")) f.Underline = UnderlineType.Single;
                        if (lower.Contains("line-through")) f.Strikeout = StrikeoutType.Single;
                        if (lower == "none") { f.Underline = UnderlineType.None; f.Strikeout = StrikeoutType.None; }
                        break;
                    case "color": f.ForeColor = ParseColor(value, f.ForeColor); break;
                    case "background-color":
                    case "background": f.BackColor = ParseColor(value, f.BackColor); break;
                    case "font-family": f.FontName = value.Split(',')[0].Trim().Trim('"', '\''); break;
                    case "font-size":
                        float size;
                        if (float.TryParse(Regex.Match(lower, @"[\d.]+").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                        {
                            f.FontSize = lower.EndsWith("px") ? size * 72f / 96f : size;
                        }
                        break;
                }
            }
        }

        private static Color ParseColor(string value, Color fallback)
        {
            value = value.Trim();
            try
            {
                Match rgb = Regex.Match(value, @"rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)");
                if (rgb.Success)
                {
                    return Color.FromArgb(int.Parse(rgb.Groups[1].Value), int.Parse(rgb.Groups[2].Value), int.Parse(rgb.Groups[3].Value));
                }
                if (value.Equals("transparent", StringComparison.OrdinalIgnoreCase)) return Color.Empty;
                Color c = ColorTranslator.FromHtml(value);
                return c.IsEmpty ? fallback : Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        private static string Hex(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        private static string Css(CharFormat f, CharFormat defaults, bool writeDefaults)
        {
            var css = new List<string>();
            if (writeDefaults || f.FontName != defaults.FontName) if (!string.IsNullOrEmpty(f.FontName)) css.Add("font-family:" + f.FontName);
            if (writeDefaults || f.FontSize != defaults.FontSize) css.Add("font-size:" + f.FontSize.ToString("0.##", CultureInfo.InvariantCulture) + "pt");
            if (f.Bold) css.Add("font-weight:bold");
            if (f.Italic) css.Add("font-style:italic");
            var decoration = new List<string>();
            if (f.Underline == UnderlineType.Single) decoration.Add("underline");
            if (f.Strikeout == StrikeoutType.Single) decoration.Add("line-through");
            if (decoration.Count > 0) css.Add("text-decoration:" + string.Join(" ", decoration));
            if (!f.ForeColor.IsEmpty) css.Add("color:" + Hex(f.ForeColor));
            if (!f.BackColor.IsEmpty) css.Add("background-color:" + Hex(f.BackColor));
            return string.Join(";", css);
        }

        private static string Encode(string text)
        {
            var sb = new StringBuilder(WebUtility.HtmlEncode(text));
            // keep runs of spaces
            return Regex.Replace(sb.ToString(), "  ", " &nbsp;");
        }

        public static string Export(Document document, HtmlDocumentExporterOptions options)
        {
            var body = new StringBuilder();
            CharFormat defaults = document.DefaultFormat();
            bool writeDefaults = options.DefaultCharacterPropertiesExportToCss;
            List<Paragraph> paragraphs = document.BuildParagraphs();
            int openList = -1;
            string openListTag = null;
            int atomIndex = 0;
            foreach (Paragraph paragraph in paragraphs)
            {
                Atom mark = paragraph.Mark;
                // paragraphs of lists that number by one abstract list run on in one list
                int listOf = mark.NumberingListIndex >= 0 && mark.NumberingListIndex < document.NumberingLists.Count
                    ? document.NumberingLists[mark.NumberingListIndex].AbstractNumberingListIndex : -1;
                if (listOf != openList)
                {
                    if (openListTag != null) body.Append("</").Append(openListTag).Append(">");
                    openList = listOf;
                    openListTag = null;
                    if (openList >= 0)
                    {
                        openListTag = document.NumberingLists[mark.NumberingListIndex].Levels[0].BulletLevel ? "ul" : "ol";
                        body.Append("<").Append(openListTag).Append(">");
                    }
                }
                int outline = mark.Style != null && mark.Style.OutlineLevel.HasValue ? mark.Style.OutlineLevel.Value : 0;
                string tag = openListTag != null ? "li" : outline >= 1 && outline <= 6 ? "h" + outline : "p";
                body.Append("<").Append(tag).Append(">");
                int end = paragraph.Range.End.ToInt - 1;
                bool any = false;
                string link = null;
                while (atomIndex < end)
                {
                    Atom a = document.Atoms[atomIndex];
                    if (a.Format.HyperlinkUri != link)
                    {
                        if (link != null) body.Append("</a>");
                        link = a.Format.HyperlinkUri;
                        if (link != null) body.Append("<a href=\"").Append(WebUtility.HtmlEncode(link)).Append("\">");
                    }
                    if (a.IsImage)
                    {
                        body.Append("<img src=\"").Append(WebUtility.HtmlEncode(a.ImageUri ?? "")).Append("\"");
                        if (a.ImageSize.Width > 0) body.Append(" width=\"").Append(Math.Round(a.ImageSize.Width * 96f / 300f)).Append("\"");
                        if (a.ImageSize.Height > 0) body.Append(" height=\"").Append(Math.Round(a.ImageSize.Height * 96f / 300f)).Append("\"");
                        body.Append(" />");
                        atomIndex++;
                        any = true;
                        continue;
                    }
                    var run = new StringBuilder();
                    CharFormat f = a.Format;
                    while (atomIndex < end && !document.Atoms[atomIndex].IsImage && document.Atoms[atomIndex].Format.Equals(f))
                    {
                        run.Append(document.Atoms[atomIndex].Ch);
                        atomIndex++;
                    }
                    string css = Css(f, defaults, writeDefaults);
                    if (css.Length > 0) body.Append("<span style=\"").Append(css).Append("\">").Append(Encode(run.ToString())).Append("</span>");
                    else body.Append(Encode(run.ToString()));
                    any = true;
                }
                if (link != null) body.Append("</a>");
                if (!any) body.Append("&nbsp;");
                body.Append("</").Append(tag).Append(">");
                atomIndex = paragraph.Range.End.ToInt;
            }
            if (openListTag != null) body.Append("</").Append(openListTag).Append(">");

            if (options.ExportRootTag == ExportRootTag.Body)
            {
                return "<body>" + body + "</body>";
            }
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>" + body + "</body></html>";
        }
    }

    internal static class RtfFormat
    {
        public static string Export(Document document)
        {
            var fonts = new List<string>();
            var colors = new List<Color>();
            Func<string, int> font = name =>
            {
                name = string.IsNullOrEmpty(name) ? "Calibri" : name;
                int at = fonts.IndexOf(name);
                if (at < 0) { fonts.Add(name); at = fonts.Count - 1; }
                return at;
            };
            Func<Color, int> color = c =>
            {
                if (c.IsEmpty) return 0;
                int at = colors.FindIndex(x => x.ToArgb() == c.ToArgb());
                if (at < 0) { colors.Add(c); at = colors.Count - 1; }
                return at + 1;
            };
            font(document.DefaultCharacterProperties.FontName);

            var body = new StringBuilder();
            List<Paragraph> paragraphs = document.BuildParagraphs();
            for (int p = 0; p < paragraphs.Count; p++)
            {
                Paragraph paragraph = paragraphs[p];
                body.Append("\\pard");
                if (paragraph.Mark.NumberingListIndex >= 0)
                {
                    body.Append("\\ls").Append(paragraph.Mark.NumberingListIndex).Append("\\ilvl").Append(paragraph.Mark.ListLevel);
                }
                if (paragraph.Style != null && paragraph.Style.Name != "Normal")
                {
                    // Paragraph styles are written as an ignorable garrorastyle destination rather
                    // than a standard \stylesheet with \sN references, so RTF readers other than
                    // this file's Import skip them.
                    body.Append("{\\*\\garrorastyle ").Append(Escape(paragraph.Style.Name)).Append(" ").Append(paragraph.Style.OutlineLevel ?? 0).Append("}");
                }
                body.Append(' ');
                int end = paragraph.Range.End.ToInt - 1;
                string link = null;
                for (int i = paragraph.Range.Start.ToInt; i < end; i++)
                {
                    Atom a = document.Atoms[i];
                    if (a.Format.HyperlinkUri != link)
                    {
                        if (link != null) body.Append("}}");
                        link = a.Format.HyperlinkUri;
                        if (link != null) body.Append("{\\field{\\*\\fldinst HYPERLINK \"").Append(Escape(link)).Append("\"}{\\fldrslt ");
                    }
                    if (a.IsImage)
                    {
                        body.Append("{\\field{\\*\\fldinst INCLUDEPICTURE \"").Append(Escape(a.ImageUri ?? "")).Append("\" \\\\d}{\\fldrslt {\\*\\garrorapicsize ")
                            .Append(((int)a.ImageSize.Width).ToString(CultureInfo.InvariantCulture)).Append(' ')
                            .Append(((int)a.ImageSize.Height).ToString(CultureInfo.InvariantCulture)).Append("}}}");
                        continue;
                    }
                    CharFormat f = a.Format;
                    var run = new StringBuilder();
                    while (i < end && !document.Atoms[i].IsImage && document.Atoms[i].Format.Equals(f))
                    {
                        run.Append(document.Atoms[i].Ch);
                        i++;
                    }
                    i--;
                    body.Append("{\\f").Append(font(f.FontName)).Append("\\fs").Append((int)Math.Round(f.FontSize * 2));
                    if (f.Bold) body.Append("\\b");
                    if (f.Italic) body.Append("\\i");
                    if (f.Underline == UnderlineType.Single) body.Append("\\ul");
                    if (f.Strikeout == StrikeoutType.Single) body.Append("\\strike");
                    if (!f.ForeColor.IsEmpty) body.Append("\\cf").Append(color(f.ForeColor));
                    if (!f.BackColor.IsEmpty) body.Append("\\cb").Append(color(f.BackColor));
                    body.Append(' ').Append(Escape(run.ToString())).Append('}');
                }
                if (link != null) body.Append("}}");
                if (p < paragraphs.Count - 1) body.Append("\\par\r\n");
            }

            var rtf = new StringBuilder("{\\rtf1\\ansi\\ansicpg1252\\deff0{\\fonttbl");
            for (int i = 0; i < fonts.Count; i++) rtf.Append("{\\f").Append(i).Append(' ').Append(Escape(fonts[i])).Append(";}");
            rtf.Append("}{\\colortbl ;");
            foreach (Color c in colors) rtf.Append("\\red").Append(c.R).Append("\\green").Append(c.G).Append("\\blue").Append(c.B).Append(';');
            rtf.Append('}');
            // Lists go into an ignorable garroralists destination instead of the standard
            // \listtable and \listoverridetable, so RTF readers other than this file's Import
            // ignore them and the \ls numbers point at nothing for them.
            if (document.NumberingLists.Count > 0)
            {
                rtf.Append("{\\*\\garroralists");
                for (int i = 0; i < document.NumberingLists.Count; i++)
                {
                    NumberingList list = document.NumberingLists[i];
                    rtf.Append(' ').Append(list.Levels[0].BulletLevel ? "bullet" : "number").Append(':').Append(list.AbstractNumberingListIndex);
                }
                rtf.Append('}');
            }
            rtf.Append("\r\n").Append(body).Append('}');
            return rtf.ToString();
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c == '\t') sb.Append("\\tab ");
                else if (c > 127) sb.Append("\\u").Append((short)c).Append('?');
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private class GroupState
        {
            public CharFormat Format;
            public string Destination;
        }

        /// <summary>
        /// Reads RTF into the empty document: paragraphs, character formatting, hyperlinks and
        /// pictures of the fields, lists and styles.
        /// </summary>
        public static void Import(Document document, string rtf)
        {
            var fonts = new Dictionary<int, string>();
            var colors = new List<Color>();
            var atoms = new List<Atom>();
            var stack = new Stack<GroupState>();
            var state = new GroupState { Format = document.DefaultFormat(), Destination = null };
            var destinationText = new StringBuilder();
            int fontNumber = 0;
            int red = 0, green = 0, blue = 0;
            bool colourWords = false;
            int paragraphList = -1, paragraphLevel = 0;
            ParagraphStyle paragraphStyle = null;
            string fieldInstruction = null;
            string pictureUri = null;
            Func<string, ParagraphStyle> styleNamed = spec =>
            {
                int space = spec.LastIndexOf(' ');
                string name = space > 0 ? spec.Substring(0, space) : spec;
                int outline;
                int.TryParse(space > 0 ? spec.Substring(space + 1) : "0", out outline);
                ParagraphStyle s = document.ParagraphStyles[name];
                if (s == null)
                {
                    s = new ParagraphStyle { Name = name, OutlineLevel = outline > 0 ? (int?)outline : null };
                    document.ParagraphStyles.Add(s);
                }
                return s;
            };
            Action<string> text = t =>
            {
                if (state.Destination == null || state.Destination == "fldrslt")
                {
                    foreach (char c in t) atoms.Add(new Atom { Ch = c, Format = state.Format.Clone() });
                }
                else
                {
                    destinationText.Append(t);
                }
            };

            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    stack.Push(state);
                    state = new GroupState { Format = state.Format.Clone(), Destination = state.Destination };
                    i++;
                }
                else if (c == '}')
                {
                    string finished = state.Destination;
                    string content = destinationText.ToString();
                    GroupState outer = stack.Count > 0 ? stack.Pop() : state;
                    if (finished != outer.Destination)
                    {
                        destinationText.Clear();
                        switch (finished)
                        {
                            case "fonttblentry": fonts[fontNumber] = content.TrimEnd(';').Trim(); break;
                            case "fldinst":
                                fieldInstruction = content.Trim();
                                Match link = Regex.Match(fieldInstruction, "^HYPERLINK\\s+\"([^\"]*)\"");
                                if (link.Success) outer.Format.HyperlinkUri = link.Groups[1].Value;
                                Match picture = Regex.Match(fieldInstruction, "^INCLUDEPICTURE\\s+\"([^\"]*)\"");
                                pictureUri = picture.Success ? picture.Groups[1].Value : null;
                                break;
                            case "garrorapicsize":
                                if (pictureUri != null)
                                {
                                    string[] size = content.Trim().Split(' ');
                                    float w = 0, h = 0;
                                    if (size.Length == 2) { float.TryParse(size[0], NumberStyles.Float, CultureInfo.InvariantCulture, out w); float.TryParse(size[1], NumberStyles.Float, CultureInfo.InvariantCulture, out h); }
                                    atoms.Add(new Atom { IsImage = true, ImageUri = pictureUri, ImageSize = new SizeF(w, h), Format = outer.Format.Clone() });
                                    pictureUri = null;
                                }
                                break;
                            case "garrorastyle": paragraphStyle = styleNamed(content.Trim()); break;
                            case "garroralists":
                                // each list as kind:abstract list number
                                foreach (string entry in content.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    string[] parts = entry.Split(':');
                                    int abstractIndex = 0;
                                    if (parts.Length > 1) int.TryParse(parts[1], out abstractIndex);
                                    while (document.AbstractNumberingLists.Count <= abstractIndex)
                                    {
                                        document.AbstractNumberingLists.Add().NumberingType = parts[0] == "bullet" ? NumberingType.Bullet : NumberingType.Simple;
                                    }
                                    document.NumberingLists.Add(abstractIndex);
                                }
                                break;
                        }
                    }
                    else if (finished == null && stack.Count > 0 && state.Format.HyperlinkUri != outer.Format.HyperlinkUri)
                    {
                        // leaving the result of a hyperlink field
                    }
                    state = outer;
                    i++;
                }
                else if (c == '\\')
                {
                    if (i + 1 >= rtf.Length) break;
                    char next = rtf[i + 1];
                    if (next == '\\' || next == '{' || next == '}') { text(next.ToString()); i += 2; continue; }
                    if (next == '*') { state.Destination = "skip"; i += 2; continue; }
                    if (next == '\'')
                    {
                        int code;
                        if (i + 4 <= rtf.Length && int.TryParse(rtf.Substring(i + 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            // Every \'hh escape is decoded as code page 1252 in this stub; the
                            // \ansicpg word and font charsets are never read, whereas the RTF
                            // standard lets both choose the code page.
                            text(Encoding.GetEncoding(1252).GetString(new[] { (byte)code }));
                        }
                        i += 4;
                        continue;
                    }
                    if (!char.IsLetter(next)) { i += 2; continue; }
                    int start = i + 1;
                    int j = start;
                    while (j < rtf.Length && char.IsLetter(rtf[j])) j++;
                    string word = rtf.Substring(start, j - start);
                    int numberStart = j;
                    if (j < rtf.Length && rtf[j] == '-') j++;
                    while (j < rtf.Length && char.IsDigit(rtf[j])) j++;
                    bool hasParam = j > numberStart;
                    int param = hasParam ? int.Parse(rtf.Substring(numberStart, j - numberStart), CultureInfo.InvariantCulture) : 0;
                    if (j < rtf.Length && rtf[j] == ' ') j++;
                    i = j;

                    if (state.Destination == "skip")
                    {
                        // the first word of an ignorable destination names it
                        if (word == "fldinst" || word == "garrorapicsize" || word == "garrorastyle" || word == "garroralists") state.Destination = word;
                        continue;
                    }
                    switch (word)
                    {
                        case "fonttbl": state.Destination = "fonttbl"; break;
                        case "colortbl": state.Destination = "colortbl"; break;
                        case "fldrslt": state.Destination = "fldrslt"; break;
                        case "field": break;
                        case "f":
                            if (state.Destination == "fonttbl" || state.Destination == "fonttblentry") { fontNumber = param; state.Destination = "fonttblentry"; }
                            else { string name; if (fonts.TryGetValue(param, out name)) state.Format.FontName = name; }
                            break;
                        case "red": red = param; colourWords = true; break;
                        case "green": green = param; colourWords = true; break;
                        case "blue": blue = param; colourWords = true; break;
                        case "fs": state.Format.FontSize = param / 2f; break;
                        case "b": state.Format.Bold = !hasParam || param != 0; break;
                        case "i": state.Format.Italic = !hasParam || param != 0; break;
                        case "ul": state.Format.Underline = !hasParam || param != 0 ? UnderlineType.Single : UnderlineType.None; break;
                        case "ulnone": state.Format.Underline = UnderlineType.None; break;
                        case "strike": state.Format.Strikeout = !hasParam || param != 0 ? StrikeoutType.Single : StrikeoutType.None; break;
                        case "cf": state.Format.ForeColor = param > 0 && param < colors.Count ? colors[param] : Color.Empty; break;
                        case "cb":
                        case "highlight": state.Format.BackColor = param > 0 && param < colors.Count ? colors[param] : Color.Empty; break;
                        case "plain":
                            CharFormat plain = document.DefaultFormat();
                            plain.HyperlinkUri = state.Format.HyperlinkUri;
                            state.Format = plain;
                            break;
                        case "pard": paragraphList = -1; paragraphLevel = 0; paragraphStyle = null; break;
                        case "ls": paragraphList = param; break;
                        case "ilvl": paragraphLevel = param; break;
                        case "tab": text("\t"); break;
                        case "u":
                            text(((char)(short)param).ToString());
                            if (i < rtf.Length && rtf[i] != '\\' && rtf[i] != '{' && rtf[i] != '}') i++;
                            break;
                        case "par":
                        case "line":
                            Atom mark = document.NewMark(null);
                            if (paragraphStyle != null) mark.Style = paragraphStyle;
                            mark.NumberingListIndex = paragraphList;
                            mark.ListLevel = paragraphLevel;
                            atoms.Add(mark);
                            break;
                    }
                }
                else if (c == '\r' || c == '\n')
                {
                    i++;
                }
                else
                {
                    if (state.Destination == "colortbl")
                    {
                        if (c == ';')
                        {
                            // an entry without colour words is the automatic colour
                            colors.Add(colourWords ? Color.FromArgb(red, green, blue) : Color.Empty);
                            red = green = blue = 0;
                            colourWords = false;
                        }
                        i++;
                        continue;
                    }
                    int k = i;
                    while (k < rtf.Length && rtf[k] != '\\' && rtf[k] != '{' && rtf[k] != '}' && rtf[k] != '\r' && rtf[k] != '\n') k++;
                    text(rtf.Substring(i, k - i));
                    i = k;
                }
            }

            // The new atoms are always inserted before the document's final paragraph mark, and
            // that mark then takes the list and style of the last \pard, since the RTF body ends
            // without a closing \par.
            document.Atoms.InsertRange(document.Atoms.Count - 1, atoms);
            Atom last = document.Atoms[document.Atoms.Count - 1];
            if (paragraphStyle != null) last.Style = paragraphStyle;
            last.NumberingListIndex = paragraphList;
            last.ListLevel = paragraphLevel;
        }
    }
}
