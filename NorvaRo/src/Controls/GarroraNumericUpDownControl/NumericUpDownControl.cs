/*
 * Keeps a nullable double Value and the box's Text in step both ways: a Value change rewrites the
 * Text, and typed text that parses sets the Value. The updatingText flag is raised around each
 * side's write so the other side's handler does not echo it back. The Up and Down keys and, while
 * the box is focused, the mouse wheel go through Step, which adds or subtracts Interval and raises
 * a bubbling incremented or decremented event.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorvaRo.Controls.GarroraNumericUpDownControl
{
    /// <summary>
    /// Number box: typed text that reads as a number sets Value; the Up and Down keys and the
    /// mouse wheel step it by Interval. Whole numbers only unless HasDecimals.
    /// </summary>
    public class NumericUpDownControl : TextBox
    {
        /// <summary>
        /// Binds two-way by default, so a plain binding writes typed values back to its source;
        /// every change goes through OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(NumericUpDownControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        public static readonly RoutedEvent ValueIncrementedEvent =
            EventManager.RegisterRoutedEvent("ValueIncremented", RoutingStrategy.Bubble, typeof(NumericUpDownChangedRoutedEventHandler), typeof(NumericUpDownControl));

        public static readonly RoutedEvent ValueDecrementedEvent =
            EventManager.RegisterRoutedEvent("ValueDecremented", RoutingStrategy.Bubble, typeof(NumericUpDownChangedRoutedEventHandler), typeof(NumericUpDownControl));

        private bool updatingText;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The step of one key press or wheel notch.
        /// </summary>
        public double Interval { get; set; } = 1;

        public bool HasDecimals { get; set; }

        /// <summary>
        /// With the buttons hidden, the keys and the wheel do not step the value.
        /// </summary>
        public bool HideUpDownButtons { get; set; }

        public ButtonsAlignment ButtonsAlignment { get; set; } = ButtonsAlignment.Right;

        public event NumericUpDownChangedRoutedEventHandler ValueIncremented
        {
            add { AddHandler(ValueIncrementedEvent, value); }
            remove { RemoveHandler(ValueIncrementedEvent, value); }
        }

        public event NumericUpDownChangedRoutedEventHandler ValueDecremented
        {
            add { AddHandler(ValueDecrementedEvent, value); }
            remove { RemoveHandler(ValueDecrementedEvent, value); }
        }

        protected virtual void OnValueChanged(double? oldValue, double? newValue)
        {
            if (!updatingText)
            {
                updatingText = true;
                // Whole-number mode formats with "0", so a Value of 2.6 shows as "3"; decimal mode
                // shows up to ten places without trailing zeros.
                Text = newValue.HasValue ? newValue.Value.ToString(HasDecimals ? "0.##########" : "0", CultureInfo.CurrentCulture) : "";
                updatingText = false;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Skipped when the text came from OnValueChanged, so the formatted text is not parsed
            // back into Value.
            if (updatingText)
            {
                return;
            }
            double parsed;
            double? newValue = null;
            if (double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out parsed))
            {
                // Math.Round rounds halves to even: typed "2.5" gives 2 and "3.5" gives 4. The
                // text itself stays as typed.
                newValue = HasDecimals ? parsed : Math.Round(parsed);
            }
            else if (Text.Length > 0)
            {
                // Text that does not parse, such as a lone "-" part-way through typing, leaves
                // Value as it was; only empty text clears it to null.
                return;
            }
            // The flag keeps this Value change from reformatting text the user is still typing.
            updatingText = true;
            Value = newValue;
            updatingText = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Step(Interval);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Step(-Interval);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The wheel steps only a focused box, one Interval per wheel event whatever the size
            // of Delta.
            if (IsKeyboardFocusWithin)
            {
                Step(e.Delta > 0 ? Interval : -Interval);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        private void Step(double amount)
        {
            if (IsReadOnly || HideUpDownButtons)
            {
                return;
            }
            // A null Value counts as 0, so the first Up gives Interval. Which event is raised
            // follows the sign of amount, not the key.
            Value = (Value ?? 0) + amount;
            RaiseEvent(new NumericUpDownChangedRoutedEventArgs(amount > 0 ? ValueIncrementedEvent : ValueDecrementedEvent, amount));
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDownControl)d).OnValueChanged((double?)e.OldValue, (double?)e.NewValue);
        }
    }
}
