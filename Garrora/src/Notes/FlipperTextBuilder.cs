/*
 * Converts rich text between HTML and the flipper text format, a markdown-like markup with extra
 * bracketed tags, in both directions. From HTML, the text is loaded into a RichEditDocumentServer,
 * a DocumentIterator walks its elements in order, and FlipperTextVisitor appends markers for
 * character formatting, headings, bullets, links and images to its buffer. To HTML,
 * FlipperTextDocumentImporter is registered on a server and the text is loaded under the custom
 * FlipperTextDocumentFormat.Id. The importer parses it with MarkdownParser, rebuilds the content
 * block by block in a scratch server and hands it to the target model as RTF, which the server
 * then exports as HTML. Two helpers add a header line with creation and modification details and
 * an edit command token to flipper strings.
 */
using Garrora.Printing.Parse;
using DevExpress.Office.Internal;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace Garrora.Notes
{
    public class FormattedTextConversionHelper
    {
        /// <summary>
        /// Builds a document model from the HTML, then lets a fresh FlipperTextVisitor walk it; the
        /// returned string is whatever the visitor appended during that walk.
        /// </summary>
        public static string GetFlipperFromHTML(string html)
        {
            using (RichEditDocumentServer richEditDocumentServer = new RichEditDocumentServer())
            {
                // The HTML string is turned into UTF-8 bytes, led by the UTF-8 preamble, before
                // loading.
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(html)).ToArray()))
                {
                    richEditDocumentServer.LoadDocument(stream, DevExpress.XtraRichEdit.DocumentFormat.Html);
                }
                var visitor = new FlipperTextVisitor(richEditDocumentServer.Document);
                // Clears the visitor's buffer so Text holds only the output of the walk below.
                visitor.Reset();

                using (DocumentIterator iterator = new DocumentIterator(richEditDocumentServer.Document, true))
                {
                    while (iterator.MoveNext())
                    {
                        // Each element calls back the Visit overload for its own type, so markers
                        // appear in the output in document order.
                        iterator.Current.Accept(visitor);
                    }
                }
                return visitor.Text;
            }
        }

        /// <summary>
        /// A null or empty input returns "" without loading anything. Register must run before
        /// LoadDocumentTemplate, because the server only knows the custom format through the
        /// importer registered here.
        /// </summary>
        public static string GetHTMLFromFlipper(string flipper)
        {
            using (RichEditDocumentServer rich = new RichEditDocumentServer())
            {
                FlipperTextDocumentImporter.Register(rich);
                if (!string.IsNullOrEmpty(flipper))
                {
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(flipper)))
                    {

                        // These options must be set before HtmlText is read: styles go inline,
                        // document properties are left out, only the body element is exported, and
                        // default character properties are not written to CSS.
                        rich.Options.Export.Html.CssPropertiesExportType = DevExpress.XtraRichEdit.Export.Html.CssPropertiesExportType.Inline;
                        rich.Options.Export.Html.ExportedDocumentProperties = DevExpress.XtraRichEdit.Export.DocumentPropertyNames.None;
                        rich.Options.Export.Html.ExportRootTag = DevExpress.XtraRichEdit.Export.Html.ExportRootTag.Body;
                        rich.Options.Export.Html.DefaultCharacterPropertiesExportToCss = false;

                        // Loading under FlipperTextDocumentFormat.Id routes the stream to
                        // FlipperTextDocumentImporter.LoadDocument, which fills this server's
                        // model.
                        rich.LoadDocumentTemplate(stream, FlipperTextDocumentFormat.Id);
                        return rich.HtmlText;
                    }
                }
            }
            return "";
        }


        /// <summary>
        /// Appends a line break and an edit command token. Example: "abc" with noteID 12 gives
        /// "abc", a new line, then "[CMD:E:12/]"; on import an Edit command block becomes an Edit
        /// link with href editcommand=12.
        /// </summary>
        public static string AddEditButtonToFlipperString(string flipper, int noteID)
        {

            string s = flipper + Environment.NewLine;
            s += "[CMD:E:" + noteID.ToString() + "/]";

            return s;
        }

        /// <summary>
        /// Puts a header line in front of the note text and, if includeEdit is set, the edit token
        /// after it; "unknown" is passed to GetUserName as the fallback name for each user ID.
        /// </summary>
        public static string AddAddedModifiedUsersTimesToFlipperString(string flipper, Data.TNote note, bool includeEdit)
        {
            string nline = Environment.NewLine;
            string addedUser = Data.TUser.GetUserName(note.AddedUserID, "unknown");
            string modifiedUser = Data.TUser.GetUserName(note.ModifiedUserID, "unknown");
            // The line break sits inside the first pair of bold markers, so that bold span opens
            // with a new line; dates are formatted with DateTime.ToString() and so follow the
            // current culture.
            string s1 = $"**{nline + note.DateAdded.ToString()} - Created by {addedUser}** | **{note.DateModified.ToString()} - Modified by {modifiedUser}**{Environment.NewLine}";
            string s2 = includeEdit ? AddEditButtonToFlipperString(flipper, note.ID) : flipper;
            return s1 + s2;
        }
    }

    /// <summary>
    /// Visitor that writes flipper text into the inherited Buffer while the document is iterated.
    /// Doc is kept to look up numbering lists, paragraphs and the default font size.
    /// </summary>
    public class FlipperTextVisitor : BufferedDocumentVisitor
    {
        const char lastLowSpecial = '\u001f';
        const char firstHighSpecial = '\uffff';
        public string Text
        {
            get
            {
                return this.Buffer.ToString();
            }
        }
        DevExpress.XtraRichEdit.API.Native.Document Doc;
        public FlipperTextVisitor(DevExpress.XtraRichEdit.API.Native.Document doc)
        {
            Doc = doc;
        }
        public void Reset()
        {
            Buffer.Clear();
        }
        #region Validate
        /// <summary>
        /// Returns true once any letter or digit is found. Runs without one, such as "   " or "--",
        /// are copied as they are, with no formatting markers and no escaping.
        /// </summary>
        bool ValidateAsText(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsLetterOrDigit(text[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These are the characters that open and close italic or bold, strikeout and underline
        /// markers; Visit(DocumentText) puts a backslash before each, so "2*3" is written as
        /// "2\*3".
        /// </summary>
        bool IsControlChar(char c)
        {
            switch (c)
            {
                case '*':
                case '~':
                case '_':
                    return true;
                default:
                    return false;
            }
        }
        #endregion
        /// <summary>
        /// Wraps a text run in the markers for its formatting and escapes marker characters inside
        /// it. Example: a bold italic run "hi" gives "***hi***".
        /// </summary>
        public override void Visit(DocumentText text)
        {

            if (ValidateAsText(text.Text))
            {
                string prefix = this.GetPrefix(text.TextProperties);
                string suffix = this.GetSuffix(text.TextProperties);
                Buffer.Append(prefix);
                for (int i = 0, length = text.Length; i < length; i++)
                {
                    char ch = text.Text[i];
                    if (this.IsControlChar(ch))
                        Buffer.Append('\\');
                    Buffer.Append(ch);
                }
                Buffer.Append(suffix);
            }
            else
                Buffer.Append(text.Text);
        }
        public override void Visit(DocumentSectionStart sectionStart)
        {
            base.Visit(sectionStart);
        }
        public override void Visit(DocumentParagraphStart paragraphStart)
        {
            // The heading level is taken from the last character of the style name. Example:
            // "garrora heading 2" gives "##". If that character is not a digit, no marker is
            // written.
            if (paragraphStart.ParagraphProperties.ParagraphStyle.Name.StartsWith("garrora heading")
                && int.TryParse(paragraphStart.ParagraphProperties.ParagraphStyle.Name.Substring(paragraphStart.ParagraphProperties.ParagraphStyle.Name.Length - 1, 1), out int hlevel))
            {
                for (int a = 0; a < hlevel; a++)
                {
                    Buffer.Append("#");
                }
            }

            // A negative NumberingListIndex means the paragraph is in no list. Only a bullet level
            // writes "+", which the importer strips and turns back into a bullet list; numbered
            // levels write nothing.
            if (paragraphStart.ParagraphProperties.NumberingListIndex >= 0 && this.Doc.NumberingLists[paragraphStart.ParagraphProperties.NumberingListIndex].Levels[paragraphStart.ParagraphProperties.ListLevel].BulletLevel)
            {
                Buffer.Append("+");
            }
        }

        /// <summary>
        /// Writes an [Img:width|height|uri] tag with both sizes divided by 1440; an inline picture
        /// with no Uri writes nothing at all.
        /// </summary>
        public override void Visit(DocumentInlinePicture inlinePicture)
        {
            //For Texts / Html
            float width = inlinePicture.ActualSize.Width / 1440;
            float height = inlinePicture.ActualSize.Height / 1440;
            string uri = inlinePicture.Uri;
            if (!string.IsNullOrEmpty(uri))
            {
                // Written with a decimal point whatever the culture, as MarkdownParser reads it.
                Buffer.Append(FormattableString.Invariant($"[Img:{width}|{height}|{uri}]"));
            }
        }

        /// <summary>
        /// Other pictures go through InsertImageUri, which writes a tag whether or not a Uri is
        /// set.
        /// </summary>
        public override void Visit(DocumentPicture picture)
        {
            InsertImageUri(picture.Uri);
        }
        /// <summary>
        /// Looks up the paragraph that this mark closes. A heading paragraph gets the same run of
        /// hashes after its text as Visit(DocumentParagraphStart) wrote before it, e.g.
        /// "##Title##".
        /// </summary>
        public override void Visit(DocumentParagraphEnd paragraphEnd)
        {
            DocumentRange range = this.Doc.CreateRange(paragraphEnd.Position, paragraphEnd.Length);
            ReadOnlyParagraphCollection paragraphs = this.Doc.Paragraphs.Get(range);

            if (paragraphs.Count == 1
                && paragraphs[0].Style.Name.StartsWith("garrora heading")
                && int.TryParse(paragraphs[0].Style.Name.Substring(paragraphs[0].Style.Name.Length - 1, 1), out int headinglevel))
            {
                for (int a = 0; a < headinglevel; a++)
                {
                    Buffer.Append("#");
                }
            }

            this.Doc.ParagraphStyles.FirstOrDefault(o => o.Name == paragraphEnd.TextProperties.StyleName);

            // The mark at Doc.Length - 1 is the document's last, so the final paragraph gets no
            // trailing line break. AppendLineOnNonEmptyContent also skips the break while nothing
            // has been written yet, so empty leading paragraphs add no blank lines.
            if (paragraphEnd.Position != this.Doc.Length - 1)
            {
                this.AppendLineOnNonEmptyContent();
            }
        }
        /// <summary>
        /// Ends a section with a line break, unless nothing has been written yet.
        /// </summary>
        public override void Visit(DocumentSectionEnd sectionEnd)
        {
            this.AppendLineOnNonEmptyContent();
        }
        /// <summary>
        /// Start and end both test NavigateUri, so a link without one writes only its text, while a
        /// link with one becomes "[text](uri)".
        /// </summary>
        public override void Visit(DocumentHyperlinkStart hyperlinkStart)
        {
            if (!string.IsNullOrEmpty(hyperlinkStart.NavigateUri))
                Buffer.Append("[");
        }
        public override void Visit(DocumentHyperlinkEnd hyperlinkEnd)
        {
            if (!string.IsNullOrEmpty(hyperlinkEnd.NavigateUri))
                Buffer.Append($"]({hyperlinkEnd.NavigateUri})");
        }
        /// <summary>
        /// With a Uri this writes a markdown image "![](uri)"; without one it writes a fixed
        /// bracketed image tag.
        /// </summary>
        void InsertImageUri(string uri)
        {
            if (!string.IsNullOrEmpty(uri))//external uri
            {
                //For Markdown
                Buffer.Append($"![]({uri})");
            }
            else	//inline image
            {
                Buffer.Append("[[img src=attached-image.jpg alt=foobar]]");
            }
        }
        /// <summary>
        /// Adds markers in a fixed order: bold, italic, strikeout, underline, fore colour, back
        /// colour, size. GetSuffix writes closers in that same order, not reversed, so a bold
        /// underlined "x" becomes "**_x**_".
        /// </summary>
        string GetPrefix(ReadOnlyTextProperties properties)
        {
            string result = string.Empty;
            if (properties.FontBold)
            {
                result = "**";
            }
            if (properties.FontItalic)
            {
                result += "*";
            }
            if (properties.StrikeoutType == StrikeoutType.Single)
            {
                result += "~~";
            }
            if (properties.UnderlineType == UnderlineType.Single)
            {
                result += "_";
            }
            // Black and empty fore colours write no tag. The value is the signed ARGB integer,
            // e.g. pure red gives "[C:-65536]".
            if (properties.ForeColor != Color.Empty && properties.ForeColor != Color.Black)
            {
                result += $"[C:{properties.ForeColor.ToArgb().ToString()}]";
            }
            // Any back colour that is not empty gets a tag, white included.
            if (properties.BackColor != Color.Empty)
            {
                result += $"[B:{properties.BackColor.ToArgb().ToString()}]";
            }

            // DoubleFontSize holds twice the point size, and the tag holds the difference in
            // points from the document default. Example: default 10 pt and a 14 pt run give 28 ≠
            // 20, so "[F:4]"; the importer adds 4 back to the default.
            if (properties.DoubleFontSize != (this.Doc.DefaultCharacterProperties.FontSize.Value * 2))
            {
                result += $"[F:{((properties.DoubleFontSize / 2) - this.Doc.DefaultCharacterProperties.FontSize.Value).ToString()}]";
            }

            return result;
        }
        /// <summary>
        /// Must test the same conditions as GetPrefix so that every opening marker gets its closer.
        /// </summary>
        string GetSuffix(ReadOnlyTextProperties properties)
        {
            string result = string.Empty;
            if (properties.FontBold)
            {
                result = "**";
            }
            if (properties.FontItalic)
            {
                result += "*";
            }
            if (properties.StrikeoutType == StrikeoutType.Single)
            {
                result += "~~";
            }
            if (properties.UnderlineType == UnderlineType.Single)
            {
                result += "_";
            }

            if (properties.ForeColor != Color.Empty && properties.ForeColor != Color.Black)
            {
                result += $"[/C]";
            }
            if (properties.BackColor != Color.Empty)
            {
                result += $"[/B]";
            }

            if (properties.DoubleFontSize != (this.Doc.DefaultCharacterProperties.FontSize.Value * 2))
            {
                result += $"[/F]";
            }
            return result;
        }
        /// <summary>
        /// Adds a line break only after some content, so an empty buffer stays empty.
        /// </summary>
        void AppendLineOnNonEmptyContent()
        {
            if (this.Buffer.Length > 0)
                this.Buffer.AppendLine();
        }
    }

    #region #AdditionalSupport
    /// <summary>
    /// Custom format id that links GetHTMLFromFlipper, the importer's Format and the options'
    /// Format.
    /// </summary>
    public static class FlipperTextDocumentFormat
    {
        public static readonly DevExpress.XtraRichEdit.DocumentFormat Id = new DevExpress.XtraRichEdit.DocumentFormat(444);
    }

    /// <summary>
    /// Importer for flipper text. It is registered on a server through Register, and the server
    /// calls LoadDocument when text is loaded with FlipperTextDocumentFormat.Id.
    /// </summary>
    public class FlipperTextDocumentImporter : IImporter<DevExpress.XtraRichEdit.DocumentFormat, bool>
    {
        /// <summary>
        /// File dialog filter returned by Filter, for files with the ftxt extension.
        /// </summary>
        internal static readonly FileDialogFilter filter = new FileDialogFilter("FipperText", "ftxt");

        public FileDialogFilter Filter
        {
            get
            {
                return filter;
            }
        }
        public DevExpress.XtraRichEdit.DocumentFormat Format
        {
            get
            {
                return FlipperTextDocumentFormat.Id;
            }
        }
        /// <summary>
        /// The returned options report the custom format id through their overridden Format.
        /// </summary>
        public DevExpress.Office.Import.IImporterOptions SetupLoading()
        {
            return new FlipperTextImporterOptions();
        }
        /// <summary>
        /// Forwards to the four-argument overload with leaveOpen set to true.
        /// </summary>
        public bool LoadDocument(DevExpress.Office.IDocumentModel documentModel, System.IO.Stream stream, DevExpress.Office.Import.IImporterOptions options)
        {
            return this.LoadDocument(documentModel, stream, options, true);
        }

        /// <summary>
        /// Reads the whole stream as UTF-8, turns the blocks from MarkdownParser into content in a
        /// scratch server, then copies that content into the target model as RTF. Returns true
        /// whenever no exception is thrown.
        /// </summary>
        public bool LoadDocument(DevExpress.Office.IDocumentModel documentModel, System.IO.Stream stream, DevExpress.Office.Import.IImporterOptions options, bool leaveOpen)
        {
            DevExpress.XtraRichEdit.Model.DocumentModel doc = (DevExpress.XtraRichEdit.Model.DocumentModel)documentModel;
            using (var richEditControl = new RichEditDocumentServer())
            {
                richEditControl.CreateNewDocument(false);

                // Deletes the first paragraph's range inside an update before any block is
                // appended.
                if (richEditControl.Document.Paragraphs.Count > 0)
                {
                    richEditControl.Document.BeginUpdate();
                    richEditControl.Document.Delete(richEditControl.Document.Paragraphs[0].Range);
                    richEditControl.Document.EndUpdate();
                }

                var parser = new MarkdownParser();
                using (System.IO.MemoryStream ms1 = new System.IO.MemoryStream())
                {
                    stream.CopyTo(ms1);
                    string str = System.Text.Encoding.UTF8.GetString(ms1.ToArray());

                    parser.Parse(str);
                    richEditControl.Document.CreatePosition(0);
                    // isInNumberedList records whether the previous block began or continued a
                    // bullet run. currentNumberingListIndex starts at -1, so the first bullet run
                    // uses abstract list 0, the next 1, and so on.
                    bool isInNumberedList = false;
                    int currentNumberingListIndex = -1;
                    // Blocks are copied into a new list before they are iterated.
                    foreach (Block block in new List<Block>(parser.GetBlocks()))
                    {

                        // Edit and Delete commands become HTML links, with href editcommand=ID or
                        // deletecommand=ID, followed by two non-breaking spaces; any other command
                        // adds nothing. Any command block ends a bullet run.
                        if (block is CommandBlock cmdblock)
                        {
                            switch (cmdblock.Command)
                            {
                                case CommandBlock.eCommand.Edit: { richEditControl.Document.AppendHtmlText($"<a href=\"editcommand={cmdblock.ID.ToString()}\">Edit</a>&nbsp;&nbsp;"); } break;
                                case CommandBlock.eCommand.Delete: { richEditControl.Document.AppendHtmlText($"<a href=\"deletecommand={cmdblock.ID.ToString()}\">Delete</a>&nbsp;&nbsp;"); } break;

                            }

                            if (isInNumberedList)
                            {
                                isInNumberedList = false;
                            }
                        }

                        if (block is StateBlock stateBlock)
                        {
                            // Every "+" in the text is removed before it is appended, not only a
                            // leading one: "+a+b" becomes "ab". The returned range is the one that
                            // gets list membership and formatting below.
                            DocumentRange range = richEditControl.Document.AppendText(stateBlock.Text.Replace("+", ""));


                            // The first "+" block after non-list content creates a new bullet
                            // abstract list: a "·" in Symbol font at left indent 100. Later "+"
                            // blocks in the same run each add a NumberingList that points to that
                            // same abstract index.
                            if (stateBlock.Text.StartsWith("+") && !isInNumberedList)
                            {
                                isInNumberedList = true;

                                AbstractNumberingList numbericlist = richEditControl.Document.AbstractNumberingLists.Add();
                                currentNumberingListIndex++;
                                numbericlist.NumberingType = NumberingType.Bullet;
                                ListLevel level = numbericlist.Levels[0];
                                level.ParagraphProperties.LeftIndent = 100;
                                level.DisplayFormatString = "·";
                                level.CharacterProperties.FontName = "Symbol";
                                NumberingList list = richEditControl.Document.NumberingLists.Add(currentNumberingListIndex);
                                richEditControl.Document.AddParagraphsToList(range, list, 0);
                            }
                            else
                            {
                                if (stateBlock.Text.StartsWith("+") & isInNumberedList)
                                {
                                    NumberingList list = richEditControl.Document.NumberingLists.Add(currentNumberingListIndex);
                                    richEditControl.Document.AddParagraphsToList(range, list, 0);
                                }
                                else
                                {
                                    // A block without a leading "+" ends the run, so the next "+"
                                    // block starts a new abstract list.
                                    if (isInNumberedList)
                                    {
                                        isInNumberedList = false;
                                    }
                                }
                            }
                            // Formatting is applied to the appended range between
                            // BeginUpdateCharacters and EndUpdateCharacters. Each flag is set on
                            // or off explicitly, so nothing carries over from earlier text.
                            CharacterProperties characterProperty = richEditControl.Document.BeginUpdateCharacters(range);
                            characterProperty.Bold = stateBlock.State.HasFlag(MarkdownParser.eCurrentState.Bold) ? true : false;
                            characterProperty.Italic = stateBlock.State.HasFlag(MarkdownParser.eCurrentState.Italic) ? true : false;
                            characterProperty.Underline = stateBlock.State.HasFlag(MarkdownParser.eCurrentState.Underline) ? UnderlineType.Single : UnderlineType.None;
                            characterProperty.Strikeout = stateBlock.State.HasFlag(MarkdownParser.eCurrentState.Strike) ? StrikeoutType.Single : StrikeoutType.None;

                            if (stateBlock.ForeColour != Color.Empty)
                            {
                                characterProperty.ForeColor = stateBlock.ForeColour;
                            }
                            else
                            {
                                characterProperty.ForeColor = Color.Empty;
                            }

                            if (stateBlock.BackColour != Color.Empty)
                            {
                                characterProperty.BackColor = stateBlock.BackColour;
                            }
                            else
                            {
                                characterProperty.BackColor = Color.Empty;
                            }

                            // FontSize is an offset from the default size, the reverse of the
                            // [F:n] tag: default 10 plus 4 gives 14 pt. Zero leaves the size
                            // untouched.
                            if (stateBlock.FontSize != 0)
                            {
                                characterProperty.FontSize = richEditControl.Document.DefaultCharacterProperties.FontSize + stateBlock.FontSize;
                            }

                            richEditControl.Document.EndUpdateCharacters(characterProperty);

                        }
                        else if (block is NewLineBlock)
                        {
                            // A carriage return starts a new paragraph, so the next text block
                            // goes into it.
                            richEditControl.Document.AppendText('\r'.ToString());
                        }
                        else if (block is ImageBlock imageBlock)
                        {
                            // The image is loaded from the file at Source and inserted at the end
                            // of the document. Source is kept as its Uri, so the visitor can write
                            // it out again, and each inch value is multiplied by 300 for the size.
                            // If loading or inserting throws, no image is added and EndUpdate
                            // still runs.
                            richEditControl.Document.BeginUpdate();
                            try
                            {
                                DocumentImage image = richEditControl.Document.Images.Insert(richEditControl.Document.Range.End, DocumentImageSource.FromFile(imageBlock.Source));
                                image.Uri = imageBlock.Source;
                                image.Size = new SizeF(imageBlock.WidthInch * 300, imageBlock.HeightInch * 300);
                            }
                            catch (Exception)
                            {

                            }
                            richEditControl.Document.EndUpdate();
                        }
                    }
                }
                // The target model gets the rebuilt content only through this RTF assignment.
                doc.InternalAPI.RtfText = richEditControl.RtfText;
            }

            return true;
        }
        /// <summary>
        /// Does nothing for a null provider. It adds an importer only when none is registered for
        /// the custom id yet, so calling it again on the same server adds no second importer.
        /// </summary>
        public static void Register(IServiceProvider provider)
        {
            if (provider == null)
                return;
            IDocumentImportManagerService documentImportManagerService = provider.GetService(typeof(IDocumentImportManagerService)) as IDocumentImportManagerService;
            if (documentImportManagerService.GetImporter(FlipperTextDocumentFormat.Id) == null)
                documentImportManagerService.RegisterImporter(new FlipperTextDocumentImporter());
        }
    }
    /// <summary>
    /// Plain text importer options whose Format is overridden to the custom flipper id.
    /// </summary>
    public class FlipperTextImporterOptions : DevExpress.XtraRichEdit.Import.PlainTextDocumentImporterOptions
    {
        protected override DevExpress.XtraRichEdit.DocumentFormat Format
        {
            get
            {
                return FlipperTextDocumentFormat.Id;
            }
        }
    }
    #endregion
}
