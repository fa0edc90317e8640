/*
 * Reads indented text made of nested "object"/"inherited" … "end" blocks into DfmDataNode objects
 * and can write them back. ReadFile loads every line and passes the whole text to
 * ReadObjectProperties as the root block. ReadObjectProperty walks one block's inner lines, finds
 * where each nested block ends by matching a closing line at the same indentation, and recurses
 * through ReadObjectProperties or ReadItemsProperties. Every node lands in the flat Nodes list,
 * with children before their parent and the root last; the tree itself exists only in Parent
 * links. SaveFile rebuilds the text by filtering Nodes by parent, level after level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Garrora.CertificateBuilder.Core.Import.Parsers
{
    public class DfmParser
    {
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// OnReadNode fires once for each node added during parsing, except the root.
        /// </summary>
        public event EventHandler OnReadNode = (a, b) => { };
        public event EventHandler OnReadNodeCount = (a, b) => { };
        public string FileName { get; private set; }
        public List<DfmDataNode> Nodes { get; private set; }
        /// <summary>
        /// Progress total raised through OnReadNodeCount: the line count minus the lines that
        /// contain a block or list keyword. It is derived from lines, not from parsed nodes.
        /// </summary>
        public long NodeCount { get; private set; }


        /// <summary>
        /// Numbers item nodes item1, item2 and so on within a list. It is static, so every parser
        /// shares it, and it resets whenever a "Name = &lt;" header starts a list.
        /// </summary>
        private static class ItemCounter
        {
            static int current;
            internal static int NextValue { get { return ++current; } }
            internal static void Reset()
            {
                current = 0;
            }
        }

        public DfmParser(string fileName)
        {
            FileName = fileName;
            Nodes = new List<DfmDataNode>();
        }

        public void ReadFile()
        {
            // A missing file leaves Nodes empty and raises no events.
            if (!File.Exists(FileName))
            {
                return;
            }
            using (var fStream = new FileStream(FileName, FileMode.Open))
            {
                using (var stream = new StreamReader(fStream))
                {
                    var data = new List<string>();
                    while (!stream.EndOfStream)
                    {
                        data.Add(stream.ReadLine());
                    }
                    NodeCount = data.Count(s => s.Contains("object") || s.Contains("inherited") || s.Contains("item") || s.Contains(" = <"));
                    NodeCount = data.Count - NodeCount;
                    OnReadNodeCount(this, EventArgs.Empty);
                    // The root is added only after the recursive parse has added all its
                    // descendants.
                    var root = ReadObjectProperties(data, null);
                    Nodes.Add(root);
                }
            }
        }

        private DfmDataNode ReadObjectProperties(IEnumerable<string> objectData, DfmDataNode parent)
        {
            string propertyType1 = "object";
            string propertyType2 = "inherited";
            DfmDataNode propertyData = new DfmDataNode();
            string firstData = objectData.ElementAt(0);
            int startIndex1;
            // If "object" is absent, IndexOf gives -1 and startIndex1 becomes 5, one less than the
            // word's length, which switches to the "inherited" header.
            startIndex1 = firstData.IndexOf(propertyType1) + propertyType1.Length;
            propertyData.PropertyType = propertyType1;
            if (startIndex1 == propertyType1.Length - 1)
            {
                startIndex1 = firstData.IndexOf(propertyType2) + propertyType2.Length;
                propertyData.PropertyType = propertyType2;
            }
            int endIndex = firstData.IndexOf(":");
            endIndex = endIndex > -1 ? endIndex : startIndex1 + 1;
            propertyData.Parent = parent;
            // For "object Form1: TForm1", startIndex1 is 6 and the colon is at 12, so the name is
            // the 5 characters from index 7, "Form1", and the class is "TForm1".
            propertyData.PropertyName = firstData.Substring(startIndex1 + 1, endIndex - startIndex1 - 1).Trim();
            propertyData.PropertyClass = firstData.Substring(endIndex + 1, firstData.Length - endIndex - 1).Trim();
            propertyData.PropertyValue = propertyData;
            int startIndex = 0;
            // Count - 2 is the number of inner lines; each ReadObjectProperty call returns the
            // index just past the property it consumed.
            int endIndex1 = objectData.Count() - 2;
            while (startIndex < endIndex1)
            {
                startIndex = ReadObjectProperty(startIndex, objectData, propertyData);
            }
            return propertyData;
        }

        /// <summary>
        /// Handles both a list header "Name = &lt;" and a single "item" block. Its first and last
        /// lines are wrappers; only the inner lines become children.
        /// </summary>
        private DfmDataNode ReadItemsProperties(IEnumerable<string> objectData, DfmDataNode parent)
        {
            DfmDataNode propertyData = new DfmDataNode();
            string firstData = objectData.ElementAt(0);
            int endIndex = firstData.IndexOf("=");
            if (endIndex > -1)
            {
                // endIndex - 1 drops the space before "=", so "  Items = <" yields "Items".
                propertyData.PropertyName = firstData.Substring(0, endIndex - 1).Trim();
                propertyData.PropertyType = "items";
                ItemCounter.Reset();
            }
            else
            {
                propertyData.PropertyName = "item" + ItemCounter.NextValue.ToString();
                propertyData.PropertyType = "item";
            }
            propertyData.PropertyValue = propertyData;
            propertyData.Parent = parent;
            int startIndex = 0;
            int endIndex1 = objectData.Count() - 2;
            while (startIndex < endIndex1)
            {
                startIndex = ReadObjectProperty(startIndex, objectData, propertyData);
            }
            return propertyData;
        }

        private int ReadObjectProperty(int startIndex, IEnumerable<string> objectData, DfmDataNode parent)
        {
            // Indices from here on are relative to the inner lines, without the block's header and
            // closing line.
            objectData = objectData.Skip(1).Take(objectData.Count() - 2);
            string initialData = objectData.ElementAt(startIndex);
            int nextIndex = startIndex;
            DfmDataNode propertyData = null;
            if (initialData.EndsWith(" item"))
            {
                // The text before "item" is the indentation. The block ends at the first later
                // line equal to that indentation plus "end"; more deeply nested blocks have longer
                // indentation and cannot match.
                string prefix = initialData.Substring(0, initialData.IndexOf("item"));
                nextIndex = objectData.Skip(startIndex).ToList().IndexOf(prefix + "end") + startIndex;
                // A failed IndexOf puts nextIndex at startIndex - 1. The last item of a list
                // closes with "end>", so that form is searched next.
                if (nextIndex == startIndex - 1)
                {
                    nextIndex = objectData.Skip(startIndex).ToList().IndexOf(prefix + "end>") + startIndex;
                }
                propertyData = ReadItemsProperties(objectData.Skip(startIndex).Take(nextIndex - startIndex + 1), parent);
            }
            else if (initialData.IndexOf("inherited") > -1)
            {
                // A nested block ends at the first line equal to its own indentation plus "end".
                string prefix = initialData.Substring(0, initialData.IndexOf("inherited"));
                nextIndex = objectData.Skip(startIndex).ToList().IndexOf(prefix + "end") + startIndex;
                propertyData = ReadObjectProperties(objectData.Skip(startIndex).Take(nextIndex - startIndex + 1), parent);
            }
            else if (initialData.IndexOf("object") > -1)
            {
                string prefix = initialData.Substring(0, initialData.IndexOf("object"));
                nextIndex = objectData.Skip(startIndex).ToList().IndexOf(prefix + "end") + startIndex;
                propertyData = ReadObjectProperties(objectData.Skip(startIndex).Take(nextIndex - startIndex + 1), parent);
            }
            else
            {
                int eqIndex = initialData.IndexOf("=");
                propertyData = new DfmDataNode();
                // With no "=", this is a continuation line and its name stays empty. Otherwise
                // eqIndex - 1 assumes " = " spacing, so "Left = 120" gives "Left".
                propertyData.PropertyName = eqIndex > 0 ? initialData.Substring(0, eqIndex - 1).Trim() : string.Empty;
                propertyData.Parent = parent;
                // Lines starting with a quote or # are string continuations and never open a
                // bracketed value.
                var hasValue = !initialData.TrimStart().StartsWith("'") && !initialData.TrimStart().StartsWith("#");
                var isRecord = initialData.EndsWith("= (");
                var isBinary = initialData.EndsWith("= {");
                var isItems = initialData.EndsWith("= <");
                // | binds tighter than &&, so this reads as hasValue && (record or binary or
                // list).
                if (hasValue && isRecord | isBinary | isItems)
                {
                    string endTerm = ")";
                    string binary = "}";
                    string items = ">";
                    string tmp = endTerm;
                    if (isBinary)
                    {
                        tmp = binary;
                    }
                    if (isItems)
                    {
                        tmp = items;
                    }
                    // Searches from startIndex for the first
                    // line ending with the closing bracket; "<>" is excluded because it is an
                    // empty list, not a close.
                    nextIndex = objectData.Skip(startIndex).ToList().IndexOf(objectData.Skip(startIndex).First(o => o.EndsWith(tmp) && !o.EndsWith("<>"))) + startIndex;
                    if (isRecord | isBinary)
                    {
                        // The list keeps the opening bracket plus every following line through the
                        // closing one, indentation included, so WriteNode can emit them unchanged.
                        propertyData.PropertyValue = new List<string>();
                        if (isRecord)
                        {
                            propertyData.PropertyType = "record";
                            ((List<string>)propertyData.PropertyValue).Add("(");
                        }
                        else
                        {
                            propertyData.PropertyType = "binary";
                            ((List<string>)propertyData.PropertyValue).Add("{");
                        }
                        ((List<string>)propertyData.PropertyValue).AddRange(objectData.Skip(startIndex + 1).Take(nextIndex - startIndex));
                    }
                    else
                    {
                        // Takes one line past the "end>" close. ReadItemsProperties drops a
                        // block's last line, so the extra line keeps "end>" among the inner lines,
                        // where it ends the last item.
                        propertyData = ReadItemsProperties(objectData.Skip(startIndex).Take(nextIndex - startIndex + 2), parent);
                    }
                }
                else
                {
                    // With no "=", eqIndex is -1 and the whole trimmed line becomes the value.
                    propertyData.PropertyValue = initialData.Substring(eqIndex + 1, initialData.Length - eqIndex - 1).Trim();
                    if (initialData.Contains("'") || initialData.Contains("#"))
                    {
                        propertyData.PropertyType = "string";
                    }
                    else
                    {
                        // Only the last character decides: "Left = 120" is a number, "Visible =
                        // False" is boolean and "Align = alClient" is unknown; any quote or #
                        // earlier made it a string.
                        var numbers = new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
                        var tmp = propertyData.PropertyValue.ToString();
                        var s1 = tmp.Length > 0 ? tmp.Substring(tmp.Length - 1, 1) : string.Empty;
                        if (numbers.Contains(s1))
                        {
                            propertyData.PropertyType = "number";
                        }
                        else if (tmp == "True" || tmp == "False")
                        {
                            propertyData.PropertyType = "boolean";
                        }
                        else
                        {
                            propertyData.PropertyType = "unknown";
                        }
                    }
                }
            }
            // Nested nodes were already added during the recursive call, so a parent always
            // follows its children here.
            Nodes.Add(propertyData);
            OnReadNode(this, EventArgs.Empty);
            // Index of the first inner line after this property, for the caller's loop.
            return nextIndex + 1;
        }

        public void SaveFile()
        {
            var fileContent = new List<string>();
            // Starts from nodes with no parent at level 0, which after ReadFile is the root.
            WriteNodes(fileContent, 0, null);
            // Overwrites FileName with UTF-16 text.
            File.WriteAllLines(FileName, fileContent.ToArray(), Encoding.Unicode);
        }

        void WriteNodes(List<string> fileContent, int identLevel, DfmDataNode parentNode)
        {
            foreach (var node in Nodes)
            {
                // Scans the whole list on each call; matching by parent writes each node under its
                // own parent, with siblings in the order they were read.
                if (ReferenceEquals(node.Parent, parentNode) && node.IdentLevel == identLevel)
                {
                    WriteNode(node, fileContent, identLevel);
                }
            }
        }

        void WriteNode(DfmDataNode node, List<string> fileContent, int identLevel)
        {
            // Two spaces of indentation per level.
            var identCount = identLevel * 2;
            var space = " ";
            var equals = " = ";
            var colon = ": ";
            var propertyStart = "<";
            var propertyEnd = ">";
            var propertyEndTerm = "end";
            string ident = string.Empty;
            for (var i = 0; i < identCount; i++)
            {
                ident += space;
            }
            switch (node.PropertyType)
            {
                case "boolean":
                case "string":
                case "number":
                case "unknown":
                    // An unnamed continuation value gets two extra spaces of indent; a named one
                    // is written as "Name = value".
                    fileContent.Add(node.PropertyName == string.Empty ? ident + space + space + node.PropertyValue : ident + node.PropertyName + equals + (node.PropertyValue?.ToString()));
                    break;
                case "record":
                case "binary":
                    var lines = (List<string>)node.PropertyValue;
                    // lines[0] is the opening bracket; the rest, already indented and including
                    // the closing line, are copied as stored, with All and an always-true
                    // predicate visiting each one.
                    fileContent.Add(ident + node.PropertyName + equals + lines[0]);
                    lines.Skip(1).All(s => { fileContent.Add(s); return true; });
                    break;
                case "inherited":
                case "object":
                    // ident was built before identLevel is raised, so the "end" line aligns with
                    // its header.
                    fileContent.Add(ident + node.PropertyType + space + node.PropertyName + colon + node.PropertyClass);
                        WriteNodes(fileContent, ++identLevel, node);
                        fileContent.Add(ident + propertyEndTerm);
                    break;
                case "items":
                    fileContent.Add(ident + node.PropertyName + equals + propertyStart);
                    WriteNodes(fileContent, ++identLevel, node);
                    // Appends ">" to the last line written, which turns the final item's "end"
                    // into "end>", or gives "Name = <>" when the list has no items.
                    fileContent[fileContent.Count - 1] = fileContent[fileContent.Count - 1] + propertyEnd;
                    break;
                case "item":
                    // The ItemCounter names are not written back; only the word "item" is.
                    fileContent.Add(ident + node.PropertyType);
                    WriteNodes(fileContent, ++identLevel, node);
                    fileContent.Add(ident + propertyEndTerm);
                    break;
            }

        }
    }
}
