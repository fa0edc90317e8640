// Stand-in for the Word automation interop (Microsoft.Office.Interop.Word): Word itself is a host
// program that can't be had here. Only the members TMSWordMailMerge calls. A document is read as
// plain text; a merge field is written in it as "{ MERGEFIELD Name \* MERGEFORMAT }", and its
// Code range is the text between the braces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Application()
        {
            Documents = new Documents();
        }

        public Documents Documents { get; private set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Both arguments beyond SaveChanges are ignored along with SaveChanges itself, and the
        /// call only empties Documents; Word would shut the host program down and save or discard
        /// changes as SaveChanges says.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            Documents.Clear();
        }
    }

    public class Documents : List<Document>
    {
        /// <summary>
        /// Only FileName is used, and the file is read as plain text; Word parses the document's
        /// own format and honours ReadOnly, the passwords and the other options.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            Document doc = new Document();
            doc.Text = File.ReadAllText(FileName.ToString());
            Add(doc);
            return doc;
        }
    }

    public class Document
    {
        internal string Text = string.Empty;

        public Document()
        {
            MailMerge = new MailMerge(this);
        }

        public MailMerge MailMerge { get; private set; }

        public Range Content
        {
            get { return new Range(this, 0, Text.Length); }
        }

        public void Activate()
        {
        }

        /// <summary>
        /// Does nothing in this stub, so the document stays in Documents; Word closes it and
        /// removes it from that collection.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class MailMerge
    {
        private readonly Document _doc;

        internal MailMerge(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Every "{ MERGEFIELD ... }" of the document, in order.
        /// </summary>
        public MailMergeFields Fields
        {
            get
            {
                MailMergeFields fields = new MailMergeFields();
                int start = 0;
                while ((start = _doc.Text.IndexOf('{', start)) >= 0)
                {
                    int end = _doc.Text.IndexOf('}', start);
                    if (end < 0)
                    {
                        break;
                    }
                    if (_doc.Text.Substring(start + 1, end - start - 1).StartsWith(" MERGEFIELD"))
                    {
                        fields.Add(new MailMergeField(new Range(_doc, start + 1, end)));
                    }
                    start = end;
                }
                return fields;
            }
        }
    }

    public class MailMergeFields : List<MailMergeField>
    {
    }

    public class MailMergeField
    {
        internal MailMergeField(Range code)
        {
            Code = code;
        }

        public Range Code { get; private set; }
    }

    public class Range
    {
        private readonly Document _doc;
        private readonly int _start;
        private readonly int _end;

        internal Range(Document doc, int start, int end)
        {
            _doc = doc;
            _start = start;
            _end = end;
        }

        public string Text
        {
            get { return _doc.Text.Substring(_start, Math.Min(_end, _doc.Text.Length) - _start); }
        }

        public Find Find
        {
            get { return new Find(_doc, this); }
        }

        public void Select()
        {
        }

        internal int Start { get { return _start; } }
        internal int End { get { return _end; } }
    }

    public class Find
    {
        private readonly Document _doc;
        private readonly Range _range;

        internal Find(Document doc, Range range)
        {
            _doc = doc;
            _range = range;
        }

        /// <summary>
        /// Finds FindText in the range; false when it is not there. Replace (a WdReplace) says
        /// whether none, the first or every match in the range becomes ReplaceWith.
        /// </summary>
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            // Matching is always ordinal and case-sensitive, whatever MatchCase, MatchWildcards or
            // the other options say; Word matches without regard to case when MatchCase is false.
            string find = FindText as string;
            int at = string.IsNullOrEmpty(find) ? -1 : _range.Text.IndexOf(find, StringComparison.Ordinal);
            if (at < 0)
            {
                return false;
            }
            WdReplace mode = Replace is WdReplace ? (WdReplace)Replace : WdReplace.wdReplaceNone;
            string with = ReplaceWith as string ?? string.Empty;
            if (mode == WdReplace.wdReplaceNone)
            {
                return true;
            }
            string text = mode == WdReplace.wdReplaceAll ? _range.Text.Replace(find, with)
                : _range.Text.Substring(0, at) + with + _range.Text.Substring(at + find.Length);
            _doc.Text = _doc.Text.Substring(0, _range.Start) + text + _doc.Text.Substring(_range.Start + _range.Text.Length);
            return true;
        }
    }

    public enum WdReplace
    {
        wdReplaceNone = 0,
        wdReplaceOne = 1,
        wdReplaceAll = 2
    }
}
