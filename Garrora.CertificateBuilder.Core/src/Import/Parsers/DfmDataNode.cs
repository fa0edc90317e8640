/*
 * One node of a parsed form-definition tree: an object or property with its name, kind, optional
 * class and value, linked upward through Parent. Key and IdentLevel walk the Parent chain on first
 * read and cache the result.
 */
namespace Garrora.CertificateBuilder.Core.Import.Parsers
{
    public class DfmDataNode
    {
        public string PropertyName { get; set; }
        public string PropertyType { get; set; }
        public string PropertyClass { get; set; }
        /// <summary>
        /// The parser stores the node itself here for object, items and item nodes, a list of raw
        /// lines for record and binary nodes, and a string otherwise.
        /// </summary>
        public object PropertyValue { get; set; }
        public DfmDataNode Parent { get; set; }

        private string key;
        /// <summary>
        /// Dotted path from the root, so "Caption" under "Label1" under "Form1" gives
        /// "Form1.Label1.Caption". It is cached, so later changes to names or parents are not
        /// reflected.
        /// </summary>
        public string Key
        {
            get
            {
                if (key == null)
                {
                    string nm = PropertyName;
                    DfmDataNode parent = Parent;
                    while (parent != null)
                    {
                        nm = parent.PropertyName + "." + nm;
                        parent = parent.Parent;
                    }
                    key = nm; 
                }
                return key; 
            }
        }

        private int? identLevel;
        /// <summary>
        /// Counts ancestors: 0 for the root and 1 for its direct children. The writer uses it for
        /// indentation, and it is cached like Key.
        /// </summary>
        public int IdentLevel
        {
            get
            {
                if (!identLevel.HasValue)
                {
                    int identCount = 0;
                    DfmDataNode parent = Parent;
                    while (parent != null)
                    {
                        identCount += 1;
                        parent = parent.Parent;
                    }
                    identLevel = identCount; 
                }
                return identLevel.Value; 
            }
        }

        public override string ToString()
        {
            if (PropertyClass != null)
            {
                return PropertyType + "::" + PropertyClass;
            }
            else
            {
                return PropertyType;
            }
        }


    }
}
