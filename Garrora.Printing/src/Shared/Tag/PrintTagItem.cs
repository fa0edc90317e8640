/*
 * Describes one selectable print tag: its tag text, description, group, drop location, the CLR
 * type of the value behind it, and the manager that owns it. The type is sorted into list, object,
 * classification (UDF) or classification type, and DisplayText adds the matching label to the
 * description. Changes to Visibility raise PropertyChanged so bound views update.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Printing.Shared.Tag {
    public class PrintTagItem : INotifyPropertyChanged {
        private Visibility _vis;
        public PointF DropLocation { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }

        public Type Type { get; set; }
        public TagManager Parent { get; private set; }
        public string Group { get; set; }

        public bool IsTableDefault { get; set; }

        public PrintTagItem(TagManager parent) {
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsList() {
            if (Type == null) return false;
            // Only a constructed List<T> counts. Arrays, other collections and classes derived
            // from List<T> return false, because the generic definition must be List<> itself.
            return Type.IsGenericType && Type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public bool IsObject()
        {
            if (Type == null) return false;
            if (Type == typeof(object)) return true;
            // Only the immediate base type is checked, by a substring of its full name, so a class
            // two levels below a matching base returns false.
            return Type.BaseType != null && Type.BaseType.FullName.Contains("Garrora.Data.TBase");

        }

        public bool IsUDF()
        {
            if (Type == null) return false;
            return Type.FullName.Contains("Garrora.Data.TClassification");
        }
        //if is classification, makes UDF equal to user-defined types/levels, udfs are items inside levels.
        public bool IsClassificationType { get; set; }
        public bool IsUDF_Type()
        {
            return IsClassificationType && IsUDF();
        }

        public string DisplayText {
            get {
                if (Type != null) {
                    // The most specific check comes first, because a classification type also
                    // passes IsUDF. For example, List<string> with description "Lines" gives
                    // "Lines (Table)".
                    if (IsUDF_Type()) return string.Format("{0} ({1})", Description, "Type");
                    if (IsUDF()) return string.Format("{0} ({1})", Description, "UDF");
                    if (IsList()) return string.Format("{0} ({1})", Description, "Table");
                    if (IsObject()) return string.Format("{0} ({1})", Description, "Multiline Label");
                }
                return Description;
            }
        }

        public override string ToString() {
            // A null Type leaves the last part empty, as in "T1 / Name / ".
            return string.Format("{0} / {1} / {2}", Tag, Description, Type?.Name ?? "");
        }
        public Visibility Visibility {
            get => _vis;
            set {
                _vis = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("Visibility"));
            }
        }
    }
}
