/*
 * Fills placeholders in a template with values read by reflection from an object, and offers two
 * static text helpers. The constructor stores its settings and at once runs either Process for
 * plain text or ProcessMarkdown for markdown. Both collect bracketed matches into TagLocation
 * records and hand them to ProcessTagInfo. ProcessTagInfo resolves each tag through
 * GetPropertyValue, which calls GetPropertyItemFromList for list items, and rewrites
 * FormattedString. GetSMSMessage fills hash-delimited paths in a communication template, and
 * GetTeamsMarkdownFromFlipper turns parsed markdown blocks into HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Garrora.Data;
using Garrora.Interfaces;
using System.ComponentModel;
using Garrora.Attributes;
using System.Collections;
using Garrora.Utilities;
using System.Windows;
using System.Linq.Expressions;
using System.Reflection;

namespace Garrora.TagReplacement
{
    /// <summary>
    /// Replaces bracketed tags in a template with property values read from BaseObject; the result
    /// is in FormattedString, set in the constructor.
    /// </summary>
    public class TagReplacer
    {
        /// <summary>
        /// One regex match. tagData is the cleaned text used for lookup. textToReplace is the raw
        /// match, brackets included, searched for in FormattedString. The offsets are relative to
        /// the text the regex ran on: the whole template in Process, a single block's text in
        /// ProcessMarkdown.
        /// </summary>
        private class TagLocation
        {
            public int tagStart;
            public int tagEnd;
            public string tagData=String.Empty;
            public string textToReplace;
        }

        /// <summary>
        /// A property whose type name contains this prefix makes the next path part be read as a
        /// list item.
        /// </summary>
        private const string GENERIC_LIST_NAMESPACE = "System.Collections.Generic.List";

        /// <summary>
        /// Root of every property path. When it is null, both processing methods leave
        /// FormattedString as the template, with backslashes removed on the markdown path.
        /// </summary>
        private object BaseObject;
        private string Format;
        private char TagStartDelim;
        /// <summary>
        /// Separator GetPropertyValue splits paths on; with '.', the path "Customer.Name" reads
        /// Customer and then Name from its value.
        /// </summary>
        private char ObjectDelim;
        private Nullable<char> TagEndDelim;
        /// <summary>
        /// Always assigned before the constructor returns, because processing runs inside it.
        /// </summary>
        public string FormattedString { get; private set; }
        /// <summary>
        /// When set, angle-bracket markup and backslashes inside a tag are stripped before lookup,
        /// and list values are joined instead of left empty.
        /// </summary>
        private bool EnableFormattedTagFix;
        private bool IsMarkdown;
        /// <summary>
        /// Only chooses the separator used when a list value is joined: "&lt;br&gt;" when set, a
        /// newline otherwise.
        /// </summary>
        private bool IsHTML;

        /// <summary>
        /// Values are read from BaseObject at construction time. ProcessMarkdown is public and can
        /// be run again later, because it first resets FormattedString from Format.
        /// </summary>
        public TagReplacer(object BaseObject, string Format, char TagStart, Nullable<char> TagEnd,char ObjectDelim,bool enableFormattedTagFix=false,bool isMarkdown=false,bool isHTML=false)
        {
            this.BaseObject = BaseObject;
            this.Format = Format;
            this.ObjectDelim = ObjectDelim;

            this.TagStartDelim = TagStart;
            this.TagEndDelim = TagEnd;

            this.EnableFormattedTagFix = enableFormattedTagFix;
            this.IsMarkdown = isMarkdown;
            this.IsHTML = isHTML;
            // The markdown path looks for tags only in parsed text, so bracketed formatting codes
            // are not resolved as properties.
            if (!IsMarkdown)
            {
                Process();
            }
            else
            {
                ProcessMarkdown();
            }
        }

        private void Process()
        {
            // FormattedString starts as the unchanged template, so a null object or format leaves
            // the text as given.
            FormattedString = Format;
            if (BaseObject == null || Format == null)
            {
                return;
            }
            List<TagLocation> TagInfo = new List<TagLocation>();

            // Lazy match, so each tag ends at its first closing bracket; nested brackets are not
            // supported.
            Regex rx = new Regex(@"\[(.*?)\]");
            MatchCollection matches = rx.Matches(this.Format);

            if (matches.Count> 0)
            {
                // Every match becomes a TagLocation, including ones that later resolve to nothing;
                // those are replaced with an empty string.
                foreach(Match m in matches)
                {
                    string correctString = "";

                    //Check the first Tag

                    bool isItemInBrackets = false;
                    // Drops everything between '<' and '>'. For "[<b>Name</b>]", '[' is kept, "b"
                    // is skipped inside the markup, "Name" is kept, "/b" is skipped and ']' is
                    // kept, giving "[Name]".
                    if (EnableFormattedTagFix && m.Value.Contains("<"))
                    {
                        string tempVal = m.Value;
                        for (int cnt = 0; cnt < tempVal.Length; cnt++)
                        {
                            char cr = tempVal[cnt];
                            {
                                if (cr == '<')
                                {
                                    isItemInBrackets = true;
                                }
                                else if (cr == '>')
                                {
                                    isItemInBrackets = false;
                                }
                                else
                                {
                                    // Brackets themselves are kept here and are removed later in
                                    // ProcessTagInfo.
                                    if(isItemInBrackets == false) {
                                        correctString += cr.ToString();
                                    }
                                }
                            }
                        }
                    }

                    // Backslashes are then removed from the text built by stripping angle-bracket
                    // markup above, or from the tag as matched.
                    string sourceText = (EnableFormattedTagFix && m.Value.Contains("<")) ? correctString : m.Value;
                    // "[Na\me]" becomes "[Name]". Without the flag, backslashes stay and the
                    // lookup uses the name as written.
                    if (EnableFormattedTagFix && sourceText.Contains("\\"))
                    {
                        correctString = sourceText.Replace("\\", "");
                    }
                    else
                    {
                        correctString = sourceText;
                    }

                    // textToReplace keeps the raw text, so the replacement still finds the tag
                    // exactly as it appears in the template after tagData has been cleaned.
                    var tag = new TagLocation
                    {
                        tagData = correctString,
                        tagStart = m.Index,
                        tagEnd = m.Index + m.Length,
                        textToReplace = m.Value
                    };

                    TagInfo.Add(tag);
                }
            }

            // An empty list is passed too; ProcessTagInfo then changes nothing.
            ProcessTagInfo(TagInfo);
        }
        /// <summary>
        /// Markdown templates are parsed into blocks and tags are only looked for in text blocks,
        /// so formatting codes are not taken as tags. Backslashes are removed from the output
        /// first.
        /// </summary>
        public void ProcessMarkdown()
        {
            // The null-conditional gives a null result for a null Format instead of throwing.
            FormattedString = Format?.Replace("\\", "");
            if (BaseObject == null || Format == null)
            {
                return;
            }
            List<TagLocation> TagInfo = new List<TagLocation>();
            List<Match> tagList = new List<Match>();


            // The parser splits the template into blocks; only the text of state blocks is
            // searched below.
            Garrora.Printing.Parse.MarkdownParser mp = new Garrora.Printing.Parse.MarkdownParser();
            mp.Parse(Format);
            List<Garrora.Printing.Parse.Block> blocks = mp.GetBlocks();

            foreach (Garrora.Printing.Parse.Block b in blocks)
            {
                // Blocks that are not StateBlock, such as new lines, carry no text to search and
                // are skipped.
                Garrora.Printing.Parse.StateBlock s = b as Garrora.Printing.Parse.StateBlock;
                if (s != null)
                {
                    Regex rx = new Regex(@"\[(.*?)\]");

                    MatchCollection matches = rx.Matches(s.Text);

                    foreach (Match m in matches)
                    {
                        tagList.Add(m);
                    }
                }
            }


            if (tagList.Count > 0)
            {
                // Same cleaning as in Process: markup stripping and backslash removal, both only
                // with EnableFormattedTagFix.
                foreach (Match m in tagList)
                {
                    string correctString = "";

                    //Check the first Tag

                    bool isItemInBrackets = false;
                    if (EnableFormattedTagFix && m.Value.Contains("<"))
                    {
                        string tempVal = m.Value;
                        for (int cnt = 0; cnt < tempVal.Length; cnt++)
                        {
                            char cr = tempVal[cnt];
                            {
                                if (cr == '<')
                                {
                                    isItemInBrackets = true;
                                }
                                else if (cr == '>')
                                {
                                    isItemInBrackets = false;
                                }
                                else
                                {
                                    if (isItemInBrackets == false)
                                    {
                                        correctString += cr.ToString();
                                    }
                                }
                            }
                        }
                    }

                    string sourceText = (EnableFormattedTagFix && m.Value.Contains("<")) ? correctString : m.Value;
                    if (EnableFormattedTagFix && sourceText.Contains("\\"))
                    {
                        correctString = sourceText.Replace("\\", "");
                    }
                    else
                    {
                        correctString = sourceText;
                    }

                    // tagStart and tagEnd are offsets within the block's text, not within the
                    // whole template.
                    var tag = new TagLocation
                    {
                        tagData = correctString,
                        tagStart = m.Index,
                        tagEnd = m.Index + m.Length,
                        textToReplace = m.Value
                    };

                    TagInfo.Add(tag);
                }
            }

            ProcessTagInfo(TagInfo);
        }

        /// <summary>
        /// Tags are resolved and replaced in match order, each on the current FormattedString. A
        /// value that itself contains the text of a later tag is therefore replaced as well.
        /// </summary>
        private void ProcessTagInfo(List<TagLocation> TagInfo)
        {

            if (TagInfo.Count > 0)
            {
                foreach (TagLocation tl in TagInfo)
                {
                    // Starts as an empty string, so a tag that resolves to nothing removes its
                    // text. "[CURRENTUSER]" has no dot, leaves this unchanged and is erased.
                    object ret = "";
                    // CURRENTUSER tags read from the logged-in user; the path after the first dot
                    // is rejoined, so [CURRENTUSER.A.B] reads A.B.
                    if (tl.tagData.Contains("[CURRENTUSER"))
                    {
                        TBase user = TBase.GetUserInfo().User;
                        // "[CURRENTUSER.Contact.EmailAddress]" splits into "[CURRENTUSER",
                        // "Contact" and "EmailAddress]". The loop rebuilds
                        // "Contact.EmailAddress]", and the bracket is stripped below.
                        var items = tl.tagData.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        if (items.Length > 1)
                        {
                            var property = "";
                            for (int i = 1; i < items.Length; i++)
                            {
                                if (i < (items.Length -1))
                                {
                                    property = property + items[i] + ".";
                                }
                                else
                                {
                                    property += items[i];
                                }

                                
                            }
                            
                            // Removes the closing bracket that the last path item still carries.
                            var remove = new List<string> { "[", "]",};

                            string s = property;
                            remove.ForEach(x => s = s.Replace(x, string.Empty));

                            // The path given is dot-joined whatever ObjectDelim is.
                            ret = ThreadHelper.GetValue(user, s);
                            // Any email property becomes a mailto link, whether the output is HTML
                            // or not.
                            if (s.Contains("EmailAddress") && ret != null)
                            {
                                // The value is used both as the link target and as the link text.
                                ret = String.Format("<a href=\"mailto:{0}\">{0}</a>", ret.ToString());
                            }
                        }
                    }
                    else
                    {
                        // Any exception during lookup or formatting falls to the catch, which
                        // blanks the tag.
                        try
                        {
                            // "[#Customer.Name#]" becomes "Customer.Name" after this line and the
                            // next.
                            var ret2 = tl.tagData.Replace("[", "").ToString().Replace("]", "");
                            // The hash signs are removed so tags written as [#Name#] resolve the
                            // same as [Name].
                            ret2 = ret2.Replace("#", "");

                            ObjectTreeAttribute ota;
                            // ota comes from the last property read and drives the formatting
                            // choices below. When it is null, every non-null value, lists and
                            // dates included, falls to ToString.
                            var val = this.GetPropertyValue(ret2, out ota);

                            if (val != null)
                            {


                                // The DateTimeFormat on the attribute applies only when it is
                                // non-empty.
                                if (ota != null && (val is DateTime) && !String.IsNullOrEmpty(ota.DateTimeFormat))
                                {
                                    ret = ((DateTime)val).ToString(ota.DateTimeFormat);
                                }
                                else if (ota != null && (val is TimeSpan) && !String.IsNullOrEmpty(ota.DateTimeFormat))
                                {
                                    // A TimeSpan is added to today's midnight so it can use the
                                    // date format; for example 1h30 with "HH:mm" gives "01:30".
                                    DateTime dt = DateTime.Today;
                                    dt = dt.Add((TimeSpan)val);
                                    ret = dt.ToString(ota.DateTimeFormat);
                                }
                                else if (ota != null && (val is string) && (ret2.Contains("_PlainText") || ret2.Contains("_NoTimeStamp")))
                                {
                                    // Strings are trimmed only for paths containing "_PlainText"
                                    // or "_NoTimeStamp"; other strings go to ToString untrimmed.
                                    ret = val.ToString().Trim();
                                }
                                else if (ota != null && val is IList)
                                {
                                    var list = val as IList;
                                    try
                                    {
                                        // Lists are only joined when EnableFormattedTagFix is on;
                                        // otherwise the tag is replaced with an empty string.
                                        if (list.Count > 0)
                                        {

                                            var sep = "";
                                            if (this.IsHTML)
                                            {
                                                sep = "<br>";
                                            }
                                            else
                                            {
                                                sep = System.Environment.NewLine;
                                            }


                                            // Lists of strings are joined directly. Any other list
                                            // is treated as TBase items and joined by DisplayName.
                                            var stringList = list as IList<string>;
                                            if (stringList != null)
                                            {
                                                if (EnableFormattedTagFix)
                                                {
                                                    ret = String.Join(sep, stringList);
                                                }
                                            }
                                            else
                                            {
                                                // Cast throws on the first item that is not a TBase,
                                                // which reaches the catch below. An empty list skips
                                                // this block and ret stays empty.
                                                var TList = list.Cast<TBase>().ToList();
                                                if (TList != null && EnableFormattedTagFix)
                                                {
                                                    ret = String.Join(sep, TList.Select(o => o.DisplayName));
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // A list that is neither strings nor TBase items throws on
                                        // Cast and shows this text instead.
                                        ret = "Cannot Be Casted as TBASE";
                                    }
                                }
                                else
                                {
                                    // Without a matching attribute case, the value's own ToString
                                    // is used.
                                    ret = val.ToString();
                                }
                            }
                            else
                            {
                                ret = "";
                            }
                        }
                        catch
                        {
                            ret = "";
                        }
                    }


                    // Replace swaps every occurrence of the tag text, so a repeated tag is filled
                    // on its first pass.
                    if (ret != null)
                    {
                        // A null ret would leave the tag text in place. The branches above always
                        // assign a non-null value except the CURRENTUSER lookup, whose null result
                        // is kept.
                        FormattedString = FormattedString.Replace(tl.textToReplace, ret.ToString());
                    }

                }
            }
        }

        /// <summary>
        /// Walks a path split on ObjectDelim from BaseObject; ota ends as the attribute of the last
        /// property read. Returns null when any step is missing.
        /// </summary>
        private object GetPropertyValue(string PropertyName, out ObjectTreeAttribute ota)
        {
            // Reset first, so a path that fails early reports no attribute.
            ota = null;

            object retVal = BaseObject;


            object[] index = null;
            PropertyInfo pi = null;
            Type t = null;

            bool checkPropertyItemFromList = false;
            if (PropertyName == null)
            {
                return null;
            }
            if (retVal == null)
            {
                return null;
            }
            // "Lines.Description[0]" splits into "Lines" and "Description[0]". Once Lines is read
            // and found to be a List, the next part goes to GetPropertyItemFromList and any later
            // parts are ignored.
            string[] parts = PropertyName.Split(this.ObjectDelim);
            foreach (string part in parts)
            {
                if (retVal == null)
                {
                    return null;
                }

                // The runtime type is used, so properties declared only on a derived type are
                // still found.
                t = retVal.GetType();

                // After a list property, the next part is read as Name[index] and ends the walk.
                if (checkPropertyItemFromList)
                {
                    return GetPropertyItemFromList(part, retVal);
                }


                pi = t.GetProperty(part);
                // Taken from the property just looked up, so after the loop ota belongs to the
                // final property read.
                ota = pi != null ? pi.GetCustomAttribute<ObjectTreeAttribute>() : null;

                // Classification containers expose dynamic properties through TypeDescriptor,
                // which GetProperty cannot see.
                if (t == typeof(TClassificationContainer))
                {
                    // The value is returned at once and any remaining path parts are not read; ota
                    // is the one from GetProperty on the container type.
                    TClassificationContainer cc = ((TClassificationContainer)retVal);
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(cc)[part];
                    if (pd != null)
                    {
                        return pd.GetValue(cc);
                    }
                }


                if (pi == null)
                {
                    return null;
                }

                // A null index reads an ordinary, non-indexed property.
                retVal = pi.GetValue(retVal, index);

                // Matches on the type's full name, for example one starting
                // "System.Collections.Generic.List`1". Types deriving from List or other
                // collections do not set the flag.
                if (pi.PropertyType.FullName.Contains(GENERIC_LIST_NAMESPACE))
                {
                    checkPropertyItemFromList = true;
                }
            }

            // A path ending at a list property returns the list itself, which ProcessTagInfo may
            // join.
            return retVal;
        }

        /// <summary>
        /// Counts by enumerating; a value that is not IEnumerable gives 0.
        /// </summary>
        private int GetListCount(object obj)
        {
            int count = 0;
            if (obj is IEnumerable)
            {
                IEnumerable enumerable = (IEnumerable)obj;
                foreach (var item in enumerable)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// propertyPart has the form Name[index] or Name[LAST]; the item's Name property is
        /// returned. Without an index, Name is read on the list itself.
        /// </summary>
        private object GetPropertyItemFromList(string propertyPart, object obj)
        {
            object ret = null;
            if (obj == null)
            {
                return null;
            }

            char[] param = { '[', ']' };
            // "Description[2]" splits into "Description" and "2"; "Description" alone splits into
            // one item.
            string[] split = propertyPart.Split(param, StringSplitOptions.RemoveEmptyEntries);
            // A part made only of brackets, such as "[]", leaves nothing to read.
            if(split.Length == 0)
            {
                return ret;
            }

            int itemNumber = -1;

            // LAST becomes Count - 1; an empty list gives -1, and Name is then read on the list
            // itself.
            if (split[split.Length - 1] == "LAST")
            {
                // With three items, "Description[LAST]" gives itemNumber 2 and split[1] becomes
                // "2".
                itemNumber = GetListCount(obj) - 1;
                split[1] = itemNumber.ToString();
            }

            // A non-number or a negative index, such as -1 from LAST on an empty list, takes the
            // else branch.
            if (int.TryParse(split[split.Length - 1], out itemNumber) && itemNumber > -1)
            {
                // The DefaultMemberAttribute names the indexer, which is Item for a list. A type
                // without the attribute throws here, and ProcessTagInfo's catch turns the tag into
                // an empty string.
                var defaultMemberAttribute = (DefaultMemberAttribute)obj.GetType().GetCustomAttributes(typeof(DefaultMemberAttribute), true)[0];
                string indexerName = defaultMemberAttribute.MemberName;

                //use reflection to grab the property info so we can get the list item
                PropertyInfo listPropertyInfo;

                listPropertyInfo = obj.GetType().GetProperty(indexerName);
                if (listPropertyInfo != null)
                {
                    try
                    { 
                        // An index past the end throws inside the try, and ret stays null.
                        object item = listPropertyInfo.GetValue(obj, new object[] { Convert.ToInt32(split[1]) });
                        if (item != null)
                        {
                            var propertyInfo = item.GetType().GetProperty(split[0]);
                            if (propertyInfo != null)
                            {
                                ret = propertyInfo.GetValue(item, null);
                            }
                        }
                    }
                    catch
                    { }
                }
            }
            else
            {
                // Reads the named property on the list object itself rather than on an item.
                PropertyInfo propInfo = obj.GetType().GetProperty(split[0]);
                if (propInfo != null)
                {
                    try
                    {
                        return propInfo.GetValue(obj, null);
                    }
                    catch
                    { }
                }
            }

            return ret;
        }

        /// <summary>
        /// Tags here are marked #Path#, with each path read from baseObject; after replacing, any
        /// remaining hash signs are removed. An unmatched final hash leaves its text unreplaced.
        /// </summary>
        public static string GetSMSMessage(TBase baseObject, TCommunicationTemplate selectedTemplate)
        {
            // "Hi #Name#, due #Due#" yields the tags "Name" and "Due", each replaced with its
            // value.
            string messageToReturn = selectedTemplate.MessageBody;
            int start = 0, end = 0;
            string cleanTag = "";
            bool gettag = false;

            int counter = 0;
            List<SMSTag> thisTag = new List<SMSTag>();
            while (counter < messageToReturn.Length)
            {
                // An opening hash: start records the index just after it, and collection begins.
                if (messageToReturn[counter] == '#' && !gettag)
                {
                    gettag = true;
                    counter++;
                    start = counter;
                }
                else if (messageToReturn[counter] == '#' & gettag)
                {
                    gettag = false;
                    end = counter;
                    thisTag.Add(BuildTag(start, end, cleanTag));
                    cleanTag = "";
                    counter++;
                }
                else
                {
                    // Only characters between a pair of hashes are collected. A trailing unmatched
                    // hash collects text that never becomes a tag.
                    if (gettag)
                        cleanTag = cleanTag + messageToReturn[counter].ToString();
                    counter++;
                }
            }

            foreach (SMSTag st in thisTag)
            {
                string objectPath = st.Tag;
                // ThreadHelper.GetValue resolves the path on baseObject; a null result becomes an
                // empty string.
                object value = ThreadHelper.GetValue(baseObject, objectPath);
                // Replaces the path text with its hash signs, so the same words elsewhere in the
                // message are kept.
                messageToReturn = messageToReturn.Replace("#" + st.Tag + "#", value != null ? value.ToString() : "");
            }
            
            // Also removes any hash signs that came from the inserted values.
            return messageToReturn.Replace("#", "");
        }

        /// <summary>
        /// Start and End are recorded, but only Tag is used when replacing.
        /// </summary>
        private static SMSTag BuildTag(int start, int end, string tag)
        {
            return new SMSTag
            {
                Start = start,
                End = end,
                Tag = tag
            };
        }

        /// <summary>
        /// Turns markdown into the HTML subset Teams accepts, one span per colour or size, each
        /// closed after its block.
        /// </summary>
        public static string GetTeamsMarkdownFromFlipper(string flipper)
        {
            // Each state block is written as its spans, then its inline tags, its text and the
            // closing tags, followed by a space.
            System.Text.StringBuilder bldr = new StringBuilder();

            Garrora.Printing.Parse.MarkdownParser mp = new Garrora.Printing.Parse.MarkdownParser();
            mp.Parse(flipper);
            List<Garrora.Printing.Parse.Block> blocks = mp.GetBlocks();
            // One closing string serves every span kind, because each kind is written as a span
            // element.
            string closeTag = "</span>";
            foreach (Garrora.Printing.Parse.Block b in blocks)
            {
                Garrora.Printing.Parse.StateBlock s = b as Garrora.Printing.Parse.StateBlock;
                if (s != null)
                {
                    string tagStart = "";
                    string tagEnd = "";

                    string fs = "";
                    string fg = "";
                    string bg = "";
                    string alignment = "";

                    // Flags combine, so a bold italic block gets both strong and em.
                    if (s.State.HasFlag(Garrora.Printing.Parse.MarkdownParser.eCurrentState.Bold))
                    {
                        tagStart += "<strong>";
                        tagEnd += "</strong>";
                    }
                    if (s.State.HasFlag(Garrora.Printing.Parse.MarkdownParser.eCurrentState.Underline))
                    {
                        tagStart += "<u>";
                        tagEnd += "</u>";
                    }
                    if (s.State.HasFlag(Garrora.Printing.Parse.MarkdownParser.eCurrentState.Italic))
                    {
                        tagStart += "<em>";
                        tagEnd += "</em>";
                    }
                    if (s.State.HasFlag(Garrora.Printing.Parse.MarkdownParser.eCurrentState.Strike))
                    {
                        tagStart += "<s>";
                        tagEnd += "</s>";
                    }
                    // Color.Empty means no colour was set. ColorTranslator.ToHtml gives either a
                    // hex value or a colour name.
                    if (s.ForeColour != System.Drawing.Color.Empty)
                    {
                        fg = "<span style=\"color:" + System.Drawing.ColorTranslator.ToHtml(s.ForeColour) + "; \">";
                    }
                    if (s.BackColour != System.Drawing.Color.Empty)
                    {
                        bg = "<span style=\"background-color:" + System.Drawing.ColorTranslator.ToHtml(s.BackColour) + ";\">";
                    }

                    if (s.FontSize != 0)
                    {
                        // Any size sets a fixed font size; the actual size in the block is not
                        // used.
                        fs = "<span style=\"font-Size:12;\">";
                    }

                    // Spans open in the order size, foreground, background, and one closing tag is
                    // appended for each one opened, so the counts match.
                    if (!String.IsNullOrEmpty(fs))
                    {
                        bldr.Append(fs);
                    }
                    if (!String.IsNullOrEmpty(fg))
                    {
                        bldr.Append(fg);
                    }
                    if (!String.IsNullOrEmpty(bg))
                    {
                        bldr.Append(bg);
                    }
                    if (!String.IsNullOrEmpty(alignment))
                    {
                        bldr.Append(alignment);
                    }

                    // Text is trimmed, so whitespace inside a block is lost at its edges and
                    // replaced by the single space appended for each block.
                    bldr.Append(tagStart + s.Text.Trim() + tagEnd);

                    if (!String.IsNullOrEmpty(fs))
                    {
                        bldr.Append(closeTag);
                    }
                    if (!String.IsNullOrEmpty(fg))
                    {
                        bldr.Append(closeTag);
                    }
                    if (!String.IsNullOrEmpty(bg))
                    {
                        bldr.Append(closeTag);
                    }
                    if (!String.IsNullOrEmpty(alignment))
                    {
                        bldr.Append(closeTag);
                    }

                }
                else if (b is Garrora.Printing.Parse.NewLineBlock)
                {
                    // A new-line block becomes a line break; other non-state blocks add only the
                    // separating space.
                    bldr.Append("<br>");
                }

                // A space separates every block, so adjacent text blocks do not run together; the
                // final one is trimmed.
                bldr.Append(" ");
            }
            return bldr.ToString().Trim();
        }
    }

    /// <summary>
    /// One hash-delimited tag found by GetSMSMessage: Start is the index after the opening hash,
    /// End is the index of the closing hash, and Tag is the text between them.
    /// </summary>
    public class SMSTag
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Tag { get; set; }
    }
}
