/*
 * Shows a greyed hint while the box is empty by swapping its background for a VisualBrush that
 * draws HintText. Once text is typed or the hint is cleared, it puts back the background it
 * remembered. ShowHint runs on every text change and on every change of HintText.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garrora.ControlLibrary
{
    /// <summary>
    /// The library's text box: while it is empty it shows HintText, greyed, in its background.
    /// </summary>
    public class GarroraBaseTextBox : TextBox
    {
        public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(GarroraBaseTextBox),
            new PropertyMetadata(null, (d, e) => ((GarroraBaseTextBox)d).ShowHint()));

        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        private Brush normalBackground;

        public GarroraBaseTextBox()
        {
            normalBackground = Background;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowHint();
        }

        private void ShowHint()
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(HintText))
            {
                // The background is remembered only when it isn't already a hint brush, so a
                // repeated call keeps the real background rather than an earlier hint.
                if (!(Background is VisualBrush))
                {
                    normalBackground = Background;
                }
                TextBlock hint = new TextBlock() { Text = HintText, Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) };
                Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else if (Background is VisualBrush)
            {
                Background = normalBackground;
            }
        }
    }
}
