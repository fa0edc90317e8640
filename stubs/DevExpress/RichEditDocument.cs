// Stand-in for the DevExpress rich text document API (DevExpress.XtraRichEdit.API.Native): the
// vendor library can't be had here. A Document is a run of positions, each a character, an image
// or a paragraph mark, with character formatting on characters and paragraph formatting (style,
// list) on marks; the document always ends with a paragraph mark. A DocumentIterator walks it as
// elements (text runs, pictures, hyperlinks, paragraph starts and ends) for a visitor. Only what
// the project's code uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// Keeps the whole document in one list of atoms, and positions are indices into that list.
    /// Paragraphs, ranges and element lists are rebuilt from the list each time they are asked for,
    /// so a Paragraph or range read before an insert or delete keeps its old indices. Text and
    /// images go in ahead of the final paragraph mark. Formatting is read by BeginUpdateCharacters
    /// and written by EndUpdateCharacters, which share the range kept on the CharacterProperties
    /// object. DocumentIterator builds its full list of elements in its constructor, so it does not
    /// see changes made to the document after that.
    /// </summary>
    public enum UnderlineType { None, Single }

    public enum StrikeoutType { None, Single }

    public enum NumberingType { MultiLevel, Simple, Bullet }

    /// <summary>
    /// Formatting of characters. Read from a range, a property is null when the characters
    /// differ; set on a range, only the properties given are changed.
    /// </summary>
    public class CharacterProperties
    {
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public UnderlineType? Underline { get; set; }
        public StrikeoutType? Strikeout { get; set; }
        /// <summary>Color.Empty is the automatic colour.</summary>
        public Color? ForeColor { get; set; }
        /// <summary>Color.Empty is no highlight.</summary>
        public Color? BackColor { get; set; }
        public float? FontSize { get; set; }
        public string FontName { get; set; }

        internal DocumentRange Range { get; set; }
    }

    /// <summary>
    /// The complete formatting of one character.
    /// </summary>
    internal sealed class CharFormat : IEquatable<CharFormat>
    {
        public bool Bold;
        public bool Italic;
        public UnderlineType Underline;
        public StrikeoutType Strikeout;
        public Color ForeColor = Color.Empty;
        public Color BackColor = Color.Empty;
        public float FontSize;
        public string FontName;
        public string HyperlinkUri;

        public CharFormat Clone()
        {
            return (CharFormat)MemberwiseClone();
        }

        public void Apply(CharacterProperties p)
        {
            if (p.Bold.HasValue) Bold = p.Bold.Value;
            if (p.Italic.HasValue) Italic = p.Italic.Value;
            if (p.Underline.HasValue) Underline = p.Underline.Value;
            if (p.Strikeout.HasValue) Strikeout = p.Strikeout.Value;
            if (p.ForeColor.HasValue) ForeColor = p.ForeColor.Value;
            if (p.BackColor.HasValue) BackColor = p.BackColor.Value;
            if (p.FontSize.HasValue) FontSize = p.FontSize.Value;
            if (p.FontName != null) FontName = p.FontName;
        }

        public bool Equals(CharFormat o)
        {
            return o != null && Bold == o.Bold && Italic == o.Italic && Underline == o.Underline && Strikeout == o.Strikeout
                && ForeColor.ToArgb() == o.ForeColor.ToArgb() && ForeColor.IsEmpty == o.ForeColor.IsEmpty
                && BackColor.ToArgb() == o.BackColor.ToArgb() && BackColor.IsEmpty == o.BackColor.IsEmpty
                && FontSize == o.FontSize && FontName == o.FontName && HyperlinkUri == o.HyperlinkUri;
        }

        public override bool Equals(object obj) { return Equals(obj as CharFormat); }
        public override int GetHashCode() { return (FontName ?? "").GetHashCode() ^ FontSize.GetHashCode(); }
    }

    /// <summary>
    /// One position of a document.
    /// </summary>
    internal sealed class Atom
    {
        public char Ch;
        public bool IsImage;
        public bool IsParagraphMark;
        public CharFormat Format;
        // images
        public string ImageUri;
        public SizeF ImageSize;
        // paragraph marks: the formatting of the paragraph they end
        public ParagraphStyle Style;
        public int NumberingListIndex = -1;
        public int ListLevel;
    }

    public class DocumentPosition
    {
        internal DocumentPosition(int position) { ToInt = position; }
        internal int ToInt { get; private set; }
        public override string ToString() { return ToInt.ToString(); }
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int length)
        {
            Start = new DocumentPosition(start);
            Length = Math.Max(0, length);
            End = new DocumentPosition(start + Length);
        }

        public DocumentPosition Start { get; private set; }
        public DocumentPosition End { get; private set; }
        public int Length { get; private set; }
    }

    public class ParagraphStyle
    {
        public string Name { get; set; }
        public string FontName { get; set; }
        public Color? ForeColor { get; set; }
        public int? OutlineLevel { get; set; }
        public float? FontSize { get; set; }
    }

    public class ParagraphStyleCollection : IEnumerable<ParagraphStyle>
    {
        private readonly List<ParagraphStyle> styles = new List<ParagraphStyle>();

        internal ParagraphStyleCollection()
        {
            styles.Add(new ParagraphStyle { Name = "Normal" });
        }

        public ParagraphStyle this[string name]
        {
            get { return styles.FirstOrDefault(s => s.Name == name); }
        }

        public ParagraphStyle CreateNew() { return new ParagraphStyle(); }

        public void Add(ParagraphStyle style)
        {
            if (!styles.Contains(style)) styles.Add(style);
        }

        public IEnumerator<ParagraphStyle> GetEnumerator() { return styles.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Paragraph
    {
        internal Paragraph(DocumentRange range, Atom mark)
        {
            Range = range;
            Mark = mark;
        }

        internal Atom Mark { get; private set; }
        public DocumentRange Range { get; private set; }
        public ParagraphStyle Style { get { return Mark.Style; } set { Mark.Style = value; } }
    }

    public class ReadOnlyParagraphCollection : IEnumerable<Paragraph>
    {
        protected readonly List<Paragraph> items;
        internal ReadOnlyParagraphCollection(List<Paragraph> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public Paragraph this[int index] { get { return items[index]; } }
        public IEnumerator<Paragraph> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ParagraphCollection : ReadOnlyParagraphCollection
    {
        internal ParagraphCollection(Document document) : base(document.BuildParagraphs()) { }

        /// <summary>The paragraphs that the range touches.</summary>
        public ReadOnlyParagraphCollection Get(DocumentRange range)
        {
            int start = range.Start.ToInt, end = range.End.ToInt;
            return new ReadOnlyParagraphCollection(items.Where(p => p.Range.Start.ToInt <= Math.Max(start, end - 1) && p.Range.End.ToInt > start).ToList());
        }
    }

    public class ListLevel
    {
        internal ListLevel(AbstractNumberingList owner)
        {
            Owner = owner;
            ParagraphProperties = new ListLevelParagraphProperties();
            CharacterProperties = new CharacterProperties();
            DisplayFormatString = "{0}.";
        }

        internal AbstractNumberingList Owner { get; private set; }
        public ListLevelParagraphProperties ParagraphProperties { get; private set; }
        public CharacterProperties CharacterProperties { get; private set; }
        public string DisplayFormatString { get; set; }
        public bool BulletLevel { get { return Owner.NumberingType == NumberingType.Bullet; } }
    }

    public class ListLevelParagraphProperties
    {
        public float LeftIndent { get; set; }
    }

    public class ListLevelCollection
    {
        private readonly List<ListLevel> levels = new List<ListLevel>();
        internal ListLevelCollection(AbstractNumberingList owner)
        {
            for (int i = 0; i < 9; i++) levels.Add(new ListLevel(owner));
        }
        public ListLevel this[int index] { get { return levels[index]; } }
        public int Count { get { return levels.Count; } }
    }

    public class AbstractNumberingList
    {
        internal AbstractNumberingList() { Levels = new ListLevelCollection(this); }
        public NumberingType NumberingType { get; set; }
        public ListLevelCollection Levels { get; private set; }
    }

    public class AbstractNumberingListCollection
    {
        internal readonly List<AbstractNumberingList> Items = new List<AbstractNumberingList>();
        public AbstractNumberingList Add()
        {
            var list = new AbstractNumberingList();
            Items.Add(list);
            return list;
        }
        public int Count { get { return Items.Count; } }
        public AbstractNumberingList this[int index] { get { return Items[index]; } }
    }

    public class NumberingList
    {
        internal NumberingList(int index, AbstractNumberingList abstractList)
        {
            Index = index;
            AbstractList = abstractList;
        }
        internal int Index { get; private set; }
        internal AbstractNumberingList AbstractList { get; private set; }
        public int AbstractNumberingListIndex { get; internal set; }
        public ListLevelCollection Levels { get { return AbstractList.Levels; } }
    }

    public class NumberingListCollection
    {
        private readonly Document document;
        internal readonly List<NumberingList> Items = new List<NumberingList>();
        internal NumberingListCollection(Document document) { this.document = document; }

        /// <summary>A list that numbers by the abstract list with the given index.</summary>
        public NumberingList Add(int abstractNumberingListIndex)
        {
            var list = new NumberingList(Items.Count, document.AbstractNumberingLists[abstractNumberingListIndex]) { AbstractNumberingListIndex = abstractNumberingListIndex };
            Items.Add(list);
            return list;
        }
        public int Count { get { return Items.Count; } }
        public NumberingList this[int index] { get { return Items[index]; } }
    }

    public class DocumentImageSource
    {
        internal string Uri { get; private set; }
        internal SizeF Size { get; private set; }

        /// <summary>
        /// An image from a file or address; the file is read for its size when it can be.
        /// </summary>
        public static DocumentImageSource FromFile(string fileName)
        {
            // The real source loads the image itself, but this stub keeps only the name. A missing
            // file, or an address rather than a file, gives a zero size, which
            // DocumentInlinePicture then reports as a 0 by 0 twip picture.
            var source = new DocumentImageSource { Uri = fileName };
            if (System.IO.File.Exists(fileName))
            {
                using (var image = Image.FromFile(fileName))
                {
                    // document units: 1/300 inch
                    source.Size = new SizeF(image.Width * 300f / image.HorizontalResolution, image.Height * 300f / image.VerticalResolution);
                }
            }
            return source;
        }
    }

    public class DocumentImage
    {
        private readonly Atom atom;
        internal DocumentImage(Atom atom) { this.atom = atom; }
        public string Uri { get { return atom.ImageUri; } set { atom.ImageUri = value; } }
        /// <summary>In document units (1/300 inch).</summary>
        public SizeF Size { get { return atom.ImageSize; } set { atom.ImageSize = value; } }
    }

    public class DocumentImageCollection
    {
        private readonly Document document;
        internal DocumentImageCollection(Document document) { this.document = document; }

        public DocumentImage Insert(DocumentPosition position, DocumentImageSource source)
        {
            var atom = new Atom { IsImage = true, ImageUri = source.Uri, ImageSize = source.Size, Format = document.FormatAt(position.ToInt) };
            document.InsertAtoms(position.ToInt, new List<Atom> { atom });
            return new DocumentImage(atom);
        }
    }

    public class DefaultCharacterPropertiesInfo
    {
        public float? FontSize { get; set; }
        public string FontName { get; set; }
    }

    public class Document
    {
        internal readonly List<Atom> Atoms = new List<Atom>();
        private int updateCount;

        internal Document()
        {
            DefaultCharacterProperties = new DefaultCharacterPropertiesInfo { FontSize = 11f, FontName = "Calibri" };
            ParagraphStyles = new ParagraphStyleCollection();
            AbstractNumberingLists = new AbstractNumberingListCollection();
            NumberingLists = new NumberingListCollection(this);
            Images = new DocumentImageCollection(this);
            Clear();
        }

        public DefaultCharacterPropertiesInfo DefaultCharacterProperties { get; private set; }
        public ParagraphStyleCollection ParagraphStyles { get; private set; }
        public AbstractNumberingListCollection AbstractNumberingLists { get; private set; }
        public NumberingListCollection NumberingLists { get; private set; }
        public DocumentImageCollection Images { get; private set; }

        public int Length { get { return Atoms.Count; } }
        /// <summary>
        /// Each read builds a new collection from the atoms as they are at that moment, so it is a
        /// snapshot; the real Paragraphs collection follows later edits to the document.
        /// </summary>
        public ParagraphCollection Paragraphs { get { return new ParagraphCollection(this); } }
        public DocumentRange Range { get { return new DocumentRange(0, Atoms.Count); } }

        /// <summary>The end of the text, before the final paragraph mark.</summary>
        public DocumentPosition CaretPosition { get { return new DocumentPosition(Atoms.Count - 1); } }

        public DocumentPosition CreatePosition(int position)
        {
            return new DocumentPosition(Math.Max(0, Math.Min(position, Atoms.Count - 1)));
        }

        public DocumentRange CreateRange(int start, int length)
        {
            start = Math.Max(0, Math.Min(start, Atoms.Count));
            return new DocumentRange(start, Math.Min(length, Atoms.Count - start));
        }

        public DocumentRange CreateRange(DocumentPosition start, int length)
        {
            return CreateRange(start.ToInt, length);
        }

        /// <summary>
        /// Here BeginUpdate and EndUpdate only keep a count that nothing reads, and every change
        /// takes effect at once; the real Document batches changes and holds back layout and change
        /// notifications until the matching EndUpdate.
        /// </summary>
        public void BeginUpdate() { updateCount++; }
        public void EndUpdate() { updateCount = Math.Max(0, updateCount - 1); }

        internal void Clear()
        {
            Atoms.Clear();
            Atoms.Add(NewMark(null));
        }

        internal CharFormat DefaultFormat()
        {
            return new CharFormat { FontSize = DefaultCharacterProperties.FontSize ?? 11f, FontName = DefaultCharacterProperties.FontName };
        }

        internal CharFormat FormatAt(int position)
        {
            return DefaultFormat();
        }

        internal Atom NewMark(Atom like)
        {
            return new Atom
            {
                IsParagraphMark = true,
                Format = DefaultFormat(),
                Style = like != null ? like.Style : ParagraphStyles["Normal"],
                NumberingListIndex = like != null ? like.NumberingListIndex : -1,
                ListLevel = like != null ? like.ListLevel : 0
            };
        }

        internal List<Paragraph> BuildParagraphs()
        {
            var result = new List<Paragraph>();
            int start = 0;
            for (int i = 0; i < Atoms.Count; i++)
            {
                if (Atoms[i].IsParagraphMark)
                {
                    result.Add(new Paragraph(new DocumentRange(start, i - start + 1), Atoms[i]));
                    start = i + 1;
                }
            }
            return result;
        }

        internal void InsertAtoms(int position, List<Atom> atoms)
        {
            position = Math.Max(0, Math.Min(position, Atoms.Count - 1));
            Atoms.InsertRange(position, atoms);
        }

        /// <summary>
        /// Adds text at the end of the document; '\r' or '\n' (a "\r\n" pair once) ends a
        /// paragraph. The new characters take the default formatting.
        /// </summary>
        public DocumentRange AppendText(string text)
        {
            int start = Atoms.Count - 1;
            Atom finalMark = Atoms[Atoms.Count - 1];
            List<Atom> atoms = TextAtoms(text ?? "", DefaultFormat(), finalMark);
            InsertAtoms(start, atoms);
            if (atoms.Any(a => a.IsParagraphMark))
            {
                // the paragraph begun at the end starts with the default paragraph formatting
                finalMark.Style = ParagraphStyles["Normal"];
                finalMark.NumberingListIndex = -1;
                finalMark.ListLevel = 0;
            }
            return new DocumentRange(start, Atoms.Count - 1 - start);
        }

        internal List<Atom> TextAtoms(string text, CharFormat format, Atom paragraphLike)
        {
            var atoms = new List<Atom>();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    atoms.Add(NewMark(paragraphLike));
                }
                else
                {
                    atoms.Add(new Atom { Ch = c, Format = format.Clone() });
                }
            }
            return atoms;
        }

        /// <summary>
        /// Adds HTML (text, formatting, links, images, paragraphs and lists) at the end.
        /// </summary>
        public DocumentRange AppendHtmlText(string html)
        {
            int start = Atoms.Count - 1;
            HtmlFormat.Import(this, html ?? "", start);
            return new DocumentRange(start, Atoms.Count - 1 - start);
        }

        /// <summary>
        /// Removes the range; the final paragraph mark always stays.
        /// </summary>
        public void Delete(DocumentRange range)
        {
            int start = range.Start.ToInt;
            int end = Math.Min(range.End.ToInt, Atoms.Count - 1);
            if (end > start)
            {
                Atoms.RemoveRange(start, end - start);
            }
        }

        public CharacterProperties BeginUpdateCharacters(DocumentRange range)
        {
            var p = new CharacterProperties { Range = range };
            List<Atom> atoms = AtomsIn(range).Where(a => !a.IsParagraphMark).ToList();
            if (atoms.Count > 0)
            {
                Func<Func<CharFormat, object>, bool> same = get => atoms.All(a => Equals(get(a.Format), get(atoms[0].Format)));
                CharFormat f = atoms[0].Format;
                if (same(x => x.Bold)) p.Bold = f.Bold;
                if (same(x => x.Italic)) p.Italic = f.Italic;
                if (same(x => x.Underline)) p.Underline = f.Underline;
                if (same(x => x.Strikeout)) p.Strikeout = f.Strikeout;
                if (same(x => x.ForeColor)) p.ForeColor = f.ForeColor;
                if (same(x => x.BackColor)) p.BackColor = f.BackColor;
                if (same(x => x.FontSize)) p.FontSize = f.FontSize;
                if (same(x => x.FontName)) p.FontName = f.FontName;
            }
            return p;
        }

        public void EndUpdateCharacters(CharacterProperties properties)
        {
            foreach (Atom a in AtomsIn(properties.Range))
            {
                if (!a.IsParagraphMark) a.Format.Apply(properties);
            }
        }

        /// <summary>
        /// Puts the paragraphs the range touches into the list at the level.
        /// </summary>
        public void AddParagraphsToList(DocumentRange range, NumberingList list, int levelIndex)
        {
            foreach (Paragraph p in Paragraphs.Get(range))
            {
                p.Mark.NumberingListIndex = list.Index;
                p.Mark.ListLevel = levelIndex;
            }
        }

        private IEnumerable<Atom> AtomsIn(DocumentRange range)
        {
            int start = Math.Max(0, range.Start.ToInt);
            int end = Math.Min(range.End.ToInt, Atoms.Count);
            for (int i = start; i < end; i++) yield return Atoms[i];
        }
    }

    // ---- the document walked as elements -------------------------------------------------

    public interface IDocumentVisitor
    {
        void Visit(DocumentText text);
        void Visit(DocumentSectionStart sectionStart);
        void Visit(DocumentSectionEnd sectionEnd);
        void Visit(DocumentParagraphStart paragraphStart);
        void Visit(DocumentParagraphEnd paragraphEnd);
        void Visit(DocumentInlinePicture inlinePicture);
        void Visit(DocumentPicture picture);
        void Visit(DocumentHyperlinkStart hyperlinkStart);
        void Visit(DocumentHyperlinkEnd hyperlinkEnd);
    }

    /// <summary>
    /// A visitor that does nothing with an element unless it overrides that Visit.
    /// </summary>
    public abstract class DocumentVisitorBase : IDocumentVisitor
    {
        public virtual void Visit(DocumentText text) { }
        public virtual void Visit(DocumentSectionStart sectionStart) { }
        public virtual void Visit(DocumentSectionEnd sectionEnd) { }
        public virtual void Visit(DocumentParagraphStart paragraphStart) { }
        public virtual void Visit(DocumentParagraphEnd paragraphEnd) { }
        public virtual void Visit(DocumentInlinePicture inlinePicture) { }
        public virtual void Visit(DocumentPicture picture) { }
        public virtual void Visit(DocumentHyperlinkStart hyperlinkStart) { }
        public virtual void Visit(DocumentHyperlinkEnd hyperlinkEnd) { }
    }

    public abstract class DocumentElementBase
    {
        internal DocumentElementBase(int position, int length)
        {
            Position = position;
            Length = length;
        }
        public int Position { get; private set; }
        public int Length { get; private set; }
        public abstract void Accept(IDocumentVisitor visitor);
    }

    public class ReadOnlyTextProperties
    {
        internal ReadOnlyTextProperties(CharFormat format, string styleName)
        {
            FontBold = format.Bold;
            FontItalic = format.Italic;
            UnderlineType = format.Underline;
            StrikeoutType = format.Strikeout;
            ForeColor = format.ForeColor;
            BackColor = format.BackColor;
            DoubleFontSize = (int)Math.Round(format.FontSize * 2);
            FontName = format.FontName;
            StyleName = styleName;
        }
        public bool FontBold { get; private set; }
        public bool FontItalic { get; private set; }
        public UnderlineType UnderlineType { get; private set; }
        public StrikeoutType StrikeoutType { get; private set; }
        public Color ForeColor { get; private set; }
        public Color BackColor { get; private set; }
        /// <summary>The font size in half points.</summary>
        public int DoubleFontSize { get; private set; }
        public string FontName { get; private set; }
        public string StyleName { get; private set; }
    }

    public class DocumentText : DocumentElementBase
    {
        internal DocumentText(int position, string text, ReadOnlyTextProperties properties) : base(position, text.Length)
        {
            Text = text;
            TextProperties = properties;
        }
        public string Text { get; private set; }
        public ReadOnlyTextProperties TextProperties { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentSectionStart : DocumentElementBase
    {
        internal DocumentSectionStart(int position) : base(position, 0) { }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentSectionEnd : DocumentElementBase
    {
        internal DocumentSectionEnd(int position) : base(position, 0) { }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class ReadOnlyParagraphProperties
    {
        internal ReadOnlyParagraphProperties(Atom mark)
        {
            ParagraphStyle = mark.Style;
            NumberingListIndex = mark.NumberingListIndex;
            ListLevel = mark.ListLevel;
        }
        public ParagraphStyle ParagraphStyle { get; private set; }
        public int NumberingListIndex { get; private set; }
        public int ListLevel { get; private set; }
    }

    public class DocumentParagraphStart : DocumentElementBase
    {
        internal DocumentParagraphStart(int position, Atom mark) : base(position, 0)
        {
            ParagraphProperties = new ReadOnlyParagraphProperties(mark);
        }
        public ReadOnlyParagraphProperties ParagraphProperties { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentParagraphEnd : DocumentElementBase
    {
        internal DocumentParagraphEnd(int position, Atom mark) : base(position, 1)
        {
            TextProperties = new ReadOnlyTextProperties(mark.Format, mark.Style?.Name);
            ParagraphProperties = new ReadOnlyParagraphProperties(mark);
        }
        public ReadOnlyTextProperties TextProperties { get; private set; }
        public ReadOnlyParagraphProperties ParagraphProperties { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentInlinePicture : DocumentElementBase
    {
        internal DocumentInlinePicture(int position, Atom atom) : base(position, 1)
        {
            Uri = atom.ImageUri;
            // twips (1/1440 inch) from document units (1/300 inch)
            ActualSize = new SizeF(atom.ImageSize.Width * 1440f / 300f, atom.ImageSize.Height * 1440f / 300f);
        }
        public string Uri { get; private set; }
        /// <summary>The size in twips.</summary>
        public SizeF ActualSize { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentPicture : DocumentElementBase
    {
        internal DocumentPicture(int position, string uri) : base(position, 1) { Uri = uri; }
        public string Uri { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentHyperlinkStart : DocumentElementBase
    {
        internal DocumentHyperlinkStart(int position, string uri) : base(position, 0) { NavigateUri = uri; }
        public string NavigateUri { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    public class DocumentHyperlinkEnd : DocumentElementBase
    {
        internal DocumentHyperlinkEnd(int position, string uri) : base(position, 0) { NavigateUri = uri; }
        public string NavigateUri { get; private set; }
        public override void Accept(IDocumentVisitor visitor) { visitor.Visit(this); }
    }

    /// <summary>
    /// Walks a document in order: section start; for each paragraph its start, its text runs
    /// (split where the formatting changes), pictures and hyperlink starts and ends, and its end;
    /// section end.
    /// </summary>
    public class DocumentIterator : IDisposable
    {
        private readonly List<DocumentElementBase> elements = new List<DocumentElementBase>();
        private int index = -1;

        /// <summary>
        /// visitFieldResultsOnly is ignored because this stub has no fields, while the real
        /// iterator uses it to choose whether field results or field codes are visited.
        /// </summary>
        public DocumentIterator(Document document, bool visitFieldResultsOnly)
        {
            elements.Add(new DocumentSectionStart(0));
            bool paragraphOpen = false;
            string link = null;
            var run = new System.Text.StringBuilder();
            int runStart = 0;
            CharFormat runFormat = null;
            string runStyle = null;
            Action flush = () =>
            {
                if (run.Length > 0)
                {
                    elements.Add(new DocumentText(runStart, run.ToString(), new ReadOnlyTextProperties(runFormat, runStyle)));
                    run.Clear();
                }
            };
            List<Paragraph> paragraphs = document.BuildParagraphs();
            int paragraph = 0;
            for (int i = 0; i < document.Atoms.Count; i++)
            {
                Atom a = document.Atoms[i];
                if (!paragraphOpen)
                {
                    elements.Add(new DocumentParagraphStart(i, paragraphs[paragraph].Mark));
                    runStyle = paragraphs[paragraph].Mark.Style?.Name;
                    paragraphOpen = true;
                }
                string atomLink = a.IsParagraphMark ? null : a.Format.HyperlinkUri;
                if (atomLink != link)
                {
                    flush();
                    if (link != null) elements.Add(new DocumentHyperlinkEnd(i, link));
                    if (atomLink != null) elements.Add(new DocumentHyperlinkStart(i, atomLink));
                    link = atomLink;
                }
                if (a.IsParagraphMark)
                {
                    flush();
                    elements.Add(new DocumentParagraphEnd(i, a));
                    paragraphOpen = false;
                    paragraph++;
                }
                else if (a.IsImage)
                {
                    flush();
                    elements.Add(new DocumentInlinePicture(i, a));
                }
                else
                {
                    if (run.Length > 0 && !a.Format.Equals(runFormat)) flush();
                    if (run.Length == 0)
                    {
                        runStart = i;
                        runFormat = a.Format;
                    }
                    run.Append(a.Ch);
                }
            }
            elements.Add(new DocumentSectionEnd(document.Atoms.Count));
        }

        public DocumentElementBase Current { get { return elements[index]; } }

        public bool MoveNext()
        {
            if (index + 1 >= elements.Count) return false;
            index++;
            return true;
        }

        public void Dispose() { }
    }
}
