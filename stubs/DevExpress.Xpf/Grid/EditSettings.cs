// Stand-in for DevExpress's WPF controls: the edit settings of a grid column; their alignment is
// given to the cells of the column.
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Editors.Settings
{
    public enum EditSettingsHorizontalAlignment
    {
        Default,
        Left,
        Right,
        Center,
        Stretch
    }

    public partial class BaseEditSettings : DependencyObject
    {
        private EditSettingsHorizontalAlignment horizontalContentAlignment;

        internal Grid.BaseColumn Column { get; set; }

        public EditSettingsHorizontalAlignment HorizontalContentAlignment
        {
            get { return horizontalContentAlignment; }
            set
            {
                horizontalContentAlignment = value;
                Column?.ApplyEditSettings();
            }
        }
    }

    public partial class TextEditSettings : BaseEditSettings
    {
    }
}

namespace DevExpress.Xpf.Grid
{
    public partial class BaseColumn
    {
        private BaseEditSettings editSettings;

        public BaseEditSettings EditSettings
        {
            get { return editSettings; }
            set
            {
                if (editSettings != null)
                {
                    editSettings.Column = null;
                }
                editSettings = value;
                if (editSettings != null)
                {
                    editSettings.Column = this;
                }
                ApplyEditSettings();
            }
        }

        /// <summary>
        /// Aligns the text of the column's cells as the edit settings say.
        /// </summary>
        internal void ApplyEditSettings()
        {
            if (editSettings == null || editSettings.HorizontalContentAlignment == EditSettingsHorizontalAlignment.Default)
            {
                ElementStyle = null;
                return;
            }
            var alignment = TextAlignment.Left;
            switch (editSettings.HorizontalContentAlignment)
            {
                case EditSettingsHorizontalAlignment.Right:
                    alignment = TextAlignment.Right;
                    break;
                case EditSettingsHorizontalAlignment.Center:
                    alignment = TextAlignment.Center;
                    break;
                case EditSettingsHorizontalAlignment.Stretch:
                    alignment = TextAlignment.Justify;
                    break;
            }
            // The stub sets only the text alignment of a TextBlock in each cell, while DevExpress
            // applies HorizontalContentAlignment to the editor in the column's cells.
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, alignment));
            ElementStyle = style;
        }
    }
}
