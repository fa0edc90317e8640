// Stand-in for DevExpress's WPF controls: the date editor (a WPF TextBox that reads and shows a
// DateTime through its mask) and the date navigator (WPF's Calendar).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public partial class TextEditBase : TextBox
    {
        /// <summary>
        /// Format of the text; with MaskUseAsDisplayFormat the value is shown in it too.
        /// </summary>
        public string Mask { get; set; }

        public bool MaskUseAsDisplayFormat { get; set; }
    }

    /// <summary>
    /// How the date editor's drop-down looks; the stand-in has no drop-down.
    /// </summary>
    public partial class BaseEditStyleSettings : DependencyObject
    {
    }

    public partial class DateEditPickerStyleSettings : BaseEditStyleSettings
    {
    }

    public partial class DateEdit : TextEditBase
    {
        public static readonly DependencyProperty DateTimeProperty =
            DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DateEdit), new PropertyMetadata(DateTime.MinValue, OnDateTimePropertyChanged));

        private bool updatingText;

        public BaseEditStyleSettings StyleSettings { get; set; }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        protected virtual void OnDateTimeChanged(DateTime oldDateTime, DateTime dateTime)
        {
            if (!updatingText)
            {
                updatingText = true;
                Text = MaskUseAsDisplayFormat && !string.IsNullOrEmpty(Mask) ? dateTime.ToString(Mask, CultureInfo.CurrentCulture) : dateTime.ToString(CultureInfo.CurrentCulture);
                updatingText = false;
            }
        }

        /// <summary>
        /// Typed text that reads as a date (in the mask, else in any form of the culture) sets
        /// the value; a time alone keeps the date part of the value.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (updatingText)
            {
                return;
            }
            DateTime parsed;
            bool ok = !string.IsNullOrEmpty(Mask) && DateTime.TryParseExact(Text, Mask, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out parsed)
                || DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out parsed);
            if (ok)
            {
                if (parsed.Date == DateTime.MinValue.Date)
                {
                    parsed = DateTime.Date + parsed.TimeOfDay;
                }
                updatingText = true;
                DateTime = parsed;
                updatingText = false;
            }
        }

        private static void OnDateTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateEdit)d).OnDateTimeChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
    }
}

namespace DevExpress.Xpf.Editors.DateNavigator
{
    public partial class DateNavigator : System.Windows.Controls.Calendar
    {
        /// <summary>
        /// Marks today's date in the calendar.
        /// </summary>
        public bool ShowTodayButton
        {
            get { return IsTodayHighlighted; }
            set { IsTodayHighlighted = value; }
        }

        /// <summary>
        /// WPF's calendar shows no week numbers; the setting is kept.
        /// </summary>
        public bool ShowWeekNumbers { get; set; }

        public Thickness CalendarPadding
        {
            get { return Padding; }
            set { Padding = value; }
        }
    }
}

namespace DevExpress.Xpf.SpellChecker
{
    /// <summary>
    /// The spell checker of the certificate text boxes; the stand-in leaves spelling to WPF's
    /// own TextBox.SpellCheck.
    /// </summary>
    public partial class SpellChecker
    {
    }
}
