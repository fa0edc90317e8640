/*
 * Fills message templates by replacing #Tag# markers with values read from a data object. Each
 * public replace method scans its text for '#' pairs to build a list of tags, then replaces every
 * "#Tag#" occurrence in the output text. The plain variants resolve a tag as a dotted property
 * path through GetPropertyValue, which hands the segment after a list property to
 * GetPropertyItemFromList. The object-tree variants only check that the tag names a property
 * marked ObjectTreeAttribute and write "[Name]" in its place. The FromHTML variants find tags in
 * the plain text but replace them in the HTML text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Garrora.Attributes;
using Garrora.Data;

namespace Garrora.Utilities
{
    public static class TTagReplacement
    {
        /// <summary>
        /// Unlike FindAndReplaceTags, the result keeps any leftover '#', and a tag that markup
        /// splits apart in the HTML is not replaced.
        /// </summary>
        public static string FindAndReplaceTagsFromHTML(TBase baseObject, string messageBodyHTML, string messagebodyPlainText)
        {
            baseObject.ClearCache();
            if (messageBodyHTML == null) messageBodyHTML = "";
            if (messagebodyPlainText == null) messagebodyPlainText = "";
            string editText = messagebodyPlainText;
            int startpoint = 0;
            string currentTag = "";
            bool collectTag = false;
            int i = 0;

            List<SMSTag> tags = new List<SMSTag>();
            // A '#' opens a tag, the next '#' closes it, and the characters between them become
            // the tag. "##" yields an empty tag, and an unclosed final tag is dropped. A stray '#'
            // shifts the pairing: "50# off #Name#" yields the tag " off ", and the last '#' opens
            // a tag that never closes.
            while (i < editText.Length)
            {
                if (editText[i] == '#' && collectTag == false)
                {
                    collectTag = true;
                    i++;
                    startpoint = i;
                }
                else if (editText[i] == '#' && collectTag == true)
                {
                    collectTag = false;
                    int endpoint = i;
                    tags.Add(BuildTag(startpoint, endpoint, currentTag));
                    currentTag = "";
                    i++;
                }
                else
                {
                    if (collectTag)
                        currentTag += editText[i];
                    i++;
                }
            }

            foreach (SMSTag tag in tags)
            {
                var val = GetPropertyValue(tag.Tag, baseObject);
                // Replace swaps every occurrence, so a tag used twice is filled on the first pass
                // and later repeats change nothing. A null value or an unresolved path becomes an
                // empty string.
                messageBodyHTML = messageBodyHTML.Replace("#" + tag.Tag + "#", (val != null) ? val.ToString() : "");
            }

            return messageBodyHTML;
        }



        /// <summary>
        /// Replaces each "#Tag#" with its value and then strips every '#', including any that were
        /// not part of a tag.
        /// </summary>
        public static string FindAndReplaceTags(TBase baseObject, string messageBody)
        {
            if (messageBody == null) messageBody = "";
            string editText = messageBody;
            int startpoint = 0;
            string currentTag = "";
            bool collectTag = false;
            int i = 0;

            List<SMSTag> tags = new List<SMSTag>();
            // Same scan as in FindAndReplaceTagsFromHTML.
            while (i < editText.Length)
            {
                if (editText[i] == '#' && collectTag == false)
                {
                    collectTag = true;
                    i++;
                    startpoint = i;
                }
                else if (editText[i] == '#' && collectTag == true)
                {
                    collectTag = false;
                    int endpoint = i;
                    tags.Add(BuildTag(startpoint, endpoint, currentTag));
                    currentTag = "";
                    i++;
                }
                else
                {
                    if (collectTag)
                        currentTag += editText[i];
                    i++;
                }
            }

            foreach (SMSTag tag in tags)
            {
                var val = GetPropertyValue(tag.Tag, baseObject);
                editText = editText.Replace("#" + tag.Tag + "#", (val != null) ? val.ToString() : "");
            }

            // In "50# off #Name#", the unresolved " off " tag is removed with its '#'s, leaving
            // "50Name#", and this strip gives "50Name".
            return editText.Replace("#", "");
        }


        /// <summary>
        /// Checks tags without reading values. A tag naming a property marked ObjectTreeAttribute
        /// becomes "[PropertyName]", and a property without the attribute sets hasErrors and leaves
        /// an unsupported-tag marker. A name that matches no property, any dotted path included, is
        /// removed silently without setting hasErrors. hasErrors is only ever set to true, so the
        /// caller must start it as false.
        /// </summary>
        public static string FindAndReplaceTagsWithObjectTreeTags(TBase baseObject, string messageBody, ref bool hasErrors)
        {
            if (messageBody == null) messageBody = "";
            Type baseType = baseObject.GetType();
            string editText = messageBody;
            int startpoint = 0;
            string currentTag = "";
            bool collectTag = false;
            int i = 0;

            List<SMSTag> tags = new List<SMSTag>();
            while (i < editText.Length)
            {
                if (editText[i] == '#' && collectTag == false)
                {
                    collectTag = true;
                    i++;
                    startpoint = i;
                }
                else if (editText[i] == '#' && collectTag == true)
                {
                    collectTag = false;
                    int endpoint = i;
                    tags.Add(BuildTag(startpoint, endpoint, currentTag));
                    currentTag = "";
                    i++;
                }
                else
                {
                    if (collectTag)
                        currentTag += editText[i];
                    i++;
                }
            }

            foreach (SMSTag tag in tags)
            {
                string val = ""; ;
                PropertyInfo pi = baseType.GetProperty(tag.Tag);
                if (pi != null)
                {
                    ObjectTreeAttribute oa = pi.GetCustomAttribute<ObjectTreeAttribute>();
                    if (oa != null)
                        val = "[" + pi.Name + "]";
                    else
                    {
                        hasErrors = true;
                        val = "[Unsupported Tag '" + tag.Tag + "']";
                    }
                }
                editText = editText.Replace("#" + tag.Tag + "#", (val != null) ? val.ToString() : "");
            }

            return editText.Replace("#", "");
        }


        /// <summary>
        /// Same checks as FindAndReplaceTagsWithObjectTreeTags, with tags taken from the plain text
        /// and written into the HTML, which keeps its leftover '#'s.
        /// </summary>
        public static string FindAndReplaceTagsWithObjectTreeTagsFromHTML(TBase baseObject, string messageBodyHTML, string messagebodyPlainText, ref bool hasErrors)
        {
            Type baseType = baseObject.GetType();
            if (messageBodyHTML == null) messageBodyHTML = "";
            if (messagebodyPlainText == null) messagebodyPlainText = "";
            string editText = messagebodyPlainText;
            int startpoint = 0;
            string currentTag = "";
            bool collectTag = false;
            int i = 0;

            List<SMSTag> tags = new List<SMSTag>();
            while (i < editText.Length)
            {
                if (editText[i] == '#' && collectTag == false)
                {
                    collectTag = true;
                    i++;
                    startpoint = i;
                }
                else if (editText[i] == '#' && collectTag == true)
                {
                    collectTag = false;
                    int endpoint = i;
                    tags.Add(BuildTag(startpoint, endpoint, currentTag));
                    currentTag = "";
                    i++;
                }
                else
                {
                    if (collectTag)
                        currentTag += editText[i];
                    i++;
                }
            }

            foreach (SMSTag tag in tags)
            {
                string val = ""; ;
                PropertyInfo pi = baseType.GetProperty(tag.Tag);
                if (pi != null)
                {
                    ObjectTreeAttribute oa = pi.GetCustomAttribute<ObjectTreeAttribute>();
                    if (oa != null)
                        val = "[" + pi.Name + "]";
                    else
                    {
                        hasErrors = true;
                        val = "[Unsupported Tag '" + tag.Tag + "']";
                    }
                }
                messageBodyHTML = messageBodyHTML.Replace("#" + tag.Tag + "#", (val != null) ? val.ToString() : "");
            }

            return messageBodyHTML;
        }

        private static SMSTag BuildTag(int start, int end, string tag)
        {
            return new SMSTag()
            {
                Start = start,
                End = end,
                Tag = tag
            };
        }

        /// <summary>
        /// Start is the index just after the opening '#' and End the index of the closing one;
        /// replacement goes by the Tag text alone.
        /// </summary>
        internal class SMSTag
        {
            public int Start { get; set; }
            public int End { get; set; }
            public string Tag { get; set; }
        }

        /// <summary>
        /// Walks a dotted path one public property at a time, starting from the runtime type of the
        /// current value; a missing property or a null step gives null. After a property whose
        /// declared type is a generic List, the next segment goes to GetPropertyItemFromList and
        /// its result is returned, so any further segments are ignored. Example:
        /// "Items.Description[0]" reads Items, then Description of the list's element 0.
        /// </summary>
        public static object GetPropertyValue(string propertyName, object obj)
        {
            bool foundList = false;

            if (propertyName == null) return null;
            if (obj == null) return null;


            foreach (var part in propertyName.Split('.'))
            {

                if (obj == null)
                    return null;

                Type type = obj.GetType();

                if (foundList)
                {
                    return GetPropertyItemFromList(part, obj);
                }
                else
                {
                    PropertyInfo p = type.GetProperty(part);
                    if (p == null)
                        return null;

                    obj = p.GetValue(obj, null);
                    // The test is on the type's full name, so only List<T>, not other collections,
                    // switches to indexed lookup.
                    if (p.PropertyType.FullName != null && p.PropertyType.FullName.Contains("System.Collections.Generic.List"))
                        foundList = true;
                }
            }

            return obj;
        }



        /// <summary>
        /// Expects a segment shaped "Name[index]". Splitting on the brackets gives the property
        /// name and the index, and the list's default member (Item for List&lt;T&gt;) is read at
        /// that index. Name is then read from that element. A segment without an index, a
        /// non-numeric or out-of-range index, or a missing property gives null.
        /// </summary>
        public static object GetPropertyItemFromList(string propertyPart, object obj)
        {
            object theObject = null;

            if (obj == null) return null;

            char[] charsToSplit = { '[', ']' };
            string[] splitted = propertyPart.Split(charsToSplit, StringSplitOptions.RemoveEmptyEntries);

            if (splitted.Length > 0)
            {
                string defaultMemberAttribute = ((DefaultMemberAttribute)obj.GetType().GetCustomAttributes(typeof(DefaultMemberAttribute), true)[0]).MemberName;


                var indexer = obj.GetType().GetProperty(defaultMemberAttribute);
                if (indexer != default)
                {
                    try
                    {
                        var objInList = indexer.GetValue(obj, new object[] { Convert.ToInt32(splitted[1]) });
                        if (objInList != null)
                        {
                            var foundPropertyItem = objInList.GetType().GetProperty(splitted[0]);
                            if (foundPropertyItem != default)
                            {
                                theObject = foundPropertyItem.GetValue(objInList, null);
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            return theObject;
        }



    }
}
