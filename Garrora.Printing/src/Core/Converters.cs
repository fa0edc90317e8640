/*
 * Column value converters swap a cell's value for other text or an image when it matches a string
 * or lies in a numeric range; the file also holds the serialiser mode enum and a property-grid
 * editor that picks an image file. Each converter gets the current value with its row object and
 * document and returns either the replacement or the value unchanged, and the Multi variants try
 * their list in order and stop at the first hit.
 */
using Garrora.Printing.Shared.Document;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Garrora.Printing.Shared.Converters
{
    /// <summary>
    /// Shows ValueString in place of a cell whose text is ConvertString.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StringToStringValueConverter : ColumnValueConverter
    {
        public string ConvertString { get; set; }
        public string ValueString { get; set; }

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            // The match is on ToString and is exact and case-sensitive; a null value never matches
            // and passes through as null.
            if (current != null && current.ToString() == ConvertString)
                return ValueString;
            return current;
        }

        public override string ToString()
        {
            return "String To String";
        }
    }

    /// <summary>
    /// Several StringToString conversions; the first whose ConvertString matches wins.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MultiStringToStringValueConverter : ColumnValueConverter
    {
        public List<StringToStringValueConverter> Conversions { get; set; } = new List<StringToStringValueConverter>();

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            // A null value never matches; the first conversion in list order wins, so later ones
            // with the same ConvertString are never used.
            var match = Conversions.FirstOrDefault(o => current != null && current.ToString() == o.ConvertString);
            return match != null ? match.ValueString : current;
        }

        public override string ToString()
        {
            return "Multi String To String";
        }
    }

    /// <summary>
    /// Several StringToImage conversions; the image of the first match, else null.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MultiStringToImageValueConverter : ColumnValueConverter
    {
        public List<StringToImageValueConverter> Conversions { get; set; } = new List<StringToImageValueConverter>();

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            // Returns the first non-null result in list order; with no hit it returns null rather
            // than the original value, unlike the string converters.
            foreach (var c in Conversions)
            {
                object v = c.GetConvertedValue(current, rowObject, document);
                if (v != null)
                    return v;
            }
            return null;
        }

        public override string ToString()
        {
            return "Multi String To Image";
        }
    }

    /// <summary>
    /// Shows ValueString for a numeric cell within [From, To].
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StringSequenceRangeValueConverter : ColumnValueConverter
    {
        public double From { get; set; }
        public double To { get; set; }
        public string ValueString { get; set; }

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            // Parsed with the current culture and inclusive at both ends: with From 1 and To 5,
            // "5" gives ValueString while "5.5" and "abc" come back unchanged.
            if (current != null && double.TryParse(current.ToString(), out double v) && v >= From && v <= To)
                return ValueString;
            return current;
        }

        public override string ToString()
        {
            return "String Sequence Range";
        }
    }
}

namespace Garrora.Printing.Serialisation
{
    public enum eSeriliserMode
    {
        XML,
        Json
    }
}

namespace Garrora.Printing.Designer
{
    using System;
    using System.Drawing.Design;
    using System.Windows.Forms;

    /// <summary>
    /// Property-grid editor that picks an image file for an image entity.
    /// </summary>
    public class FilenamePropertyGridEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal gives the property an ellipsis button that opens the dialog below.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                // Each entry of IMAGE_FILE_TYPES gets a leading '*', and the entries are joined
                // with ';' under the label "Images".
                dlg.Filter = "Images|" + string.Join(";", Shared.Entities.ImageEntity.IMAGE_FILE_TYPES.Select(o => "*" + o));
                dlg.FileName = value as string;
                // Cancelling returns the old value, so the property is left as it was.
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : value;
            }
        }
    }
}
