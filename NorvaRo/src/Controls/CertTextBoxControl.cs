/*
 * A text box that edits one property and converts the typed text to the data type of the
 * descriptor's binding before storing it. The constructor takes the property and a TextBoxControl
 * descriptor, subscribes through SetBinding, and applies the descriptor's read-only, uppercase and
 * tooltip settings. BuildTextBox adds size, wrapping and canvas position. Edits flow from
 * OnTextChanged into Property.setValue, and property changes flow back through
 * Property_OnPropertyChanged into Text. Dispose detaches the Loaded and change handlers and clears
 * any custom spell-check dictionaries.
 */
using Garrora.ControlLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;

namespace NorvaRo.Controls
{
    public class CertTextBoxControl : GarroraBaseTextBox, IHasBinding, IDisposable
    {
        private string _propertyName;
        /// <summary>
        /// The bound property. While it is null, typed text is not stored anywhere.
        /// </summary>
        private GarroraProperty Property;


        public void Dispose()
        {
            // Reads the attached SpellCheck dictionaries for this box, and clears them through the
            // instance property only when there are any.
            if (System.Windows.Controls.SpellCheck.GetCustomDictionaries(this).Count > 0) 
            {
                this.SpellCheck.CustomDictionaries.Clear();
            }
            this.Loaded -= OnLoaded;
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
            }
        }

        private TextBoxControl controlDescriptor { get; set; }

        public BaseControl ControlDescriptor
        {
            get
            {
                return controlDescriptor;
            }
        }

        /// <summary>
        /// True only when a descriptor exists and is both editable and unlockable.
        /// </summary>
        public bool IsUnlockable
        {
            get
            {
                if (controlDescriptor != null && controlDescriptor.IsEditable && controlDescriptor.IsUnlockable)
                {
                    return true;
                }
                return false;
            }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// A missing or non-editable descriptor keeps the box read-only whatever locked says.
        /// Otherwise read-only simply follows locked.
        /// </summary>
        public void SetLocked(bool locked)
        {
            if (controlDescriptor != null && controlDescriptor.IsEditable)
            {
                this.IsReadOnly = locked;
            }
            else
            {
                this.IsReadOnly = true;
            }

        }

        /// <summary>
        /// Runs after the template is applied, so PART_ContentHost can be found. Setting the inner
        /// content's margin to zero removes the template's default inset around the text.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ScrollViewer sv = Template.FindName("PART_ContentHost", this) as ScrollViewer;
            if (sv != null && sv.Content != null && sv.Content is FrameworkElement)
            {
                (sv.Content as FrameworkElement).Margin = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Expects a non-null tbc, because HintText is read from its ToolTip before the null check
        /// further down.
        /// </summary>
        public CertTextBoxControl(string propertyName, GarroraProperty property, TextBoxControl tbc) : base()
        {
            this.Loaded += OnLoaded;
            controlDescriptor = tbc;

            this.Padding = new Thickness(0);
            this.Margin = new Thickness(0);

            _propertyName = propertyName;
            Property = property;
            this.HintText = tbc.ToolTip;
            
            if (property != null)
            {
                // SetBinding also calls RefreshBinding, so Text is filled from the property here,
                // before uppercasing is switched on below.
                SetBinding(property);
            }

            if (tbc != null)
            {
                if (!tbc.IsEditable)
                {
                    this.IsReadOnly = true;
                }

                if (tbc.ForceUppercase)
                {
                    this.CharacterCasing = System.Windows.Controls.CharacterCasing.Upper;
                }

                if (!string.IsNullOrEmpty(tbc.ToolTip))
                {
                    this.ToolTip = tbc.ToolTip;
                }
            }
        }

        /// <summary>
        /// Converts the new value to text, with null as an empty string and uppercasing when the
        /// descriptor forces it. A Text that differs from the current one raises OnTextChanged,
        /// which stores the value back into the property.
        /// </summary>
        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            string value = (property.getValue() == null) ? "" : property.getValue().ToString();

            if (controlDescriptor.ForceUppercase)
            {
                value = value.ToUpper();
            }
            this.SetValue(TextBox.TextProperty, value);
        }

        /// <summary>
        /// Chooses the parse by the descriptor's Binding.DataType. INTEGER, DECIMAL (parsed as
        /// double), FLOAT and DATETIME parse Text, and any other type stores the raw text. Each
        /// branch is wrapped so that an exception from setValue restores Text from the property.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (Text != null && Property != null && controlDescriptor != null && controlDescriptor.Binding != null)
            {
                if (controlDescriptor.Binding.DataType == "INTEGER")
                {
                    try
                    {
                        int value = 0;
                        // A successful parse is stored. When the parse fails and the property is
                        // empty, Text is reset to value, which TryParse has set to 0. For example,
                        // typing "a" into an empty INTEGER box shows "0". A failed parse on a
                        // non-empty property leaves both Text and the property as they are.
                        if (int.TryParse(Text, out value))
                        {
                            Property.setValue(value);
                        }
                        else
                        {
                            if (Property.isEmpty())
                            {
                                this.SetValue(TextBox.TextProperty, value.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If storing throws, Text falls back to the property's current value,
                        // shown as empty when that value is null.
                        this.SetValue(TextBox.TextProperty, Property.getValue()?.ToString());
                    }
                }
                else if (controlDescriptor.Binding.DataType == "DECIMAL")
                {
                    try
                    {
                        double value = 0.0;
                        // Unlike the other typed branches, blank text is skipped entirely for
                        // DECIMAL, so clearing the box keeps the last stored number.
                        if (!string.IsNullOrWhiteSpace(Text))
                        {
                            if (double.TryParse(Text, out value))
                            {
                                Property.setValue(value);
                            }
                            else
                            {
                                if (Property.isEmpty())
                                {
                                    this.SetValue(TextBox.TextProperty, value.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.SetValue(TextBox.TextProperty, Property.getValue()?.ToString());
                    }
                }
                else if (controlDescriptor.Binding.DataType == "FLOAT")
                {
                    try
                    {
                        float value = 0.0f;

                        // Same pattern as INTEGER: a failed parse on an empty property shows the
                        // float 0 that TryParse left in value.
                        if (float.TryParse(Text, out value))
                        {
                            Property.setValue(value);
                        }
                        else
                        {
                            if (Property.isEmpty())
                            {
                                this.SetValue(TextBox.TextProperty, value.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.SetValue(TextBox.TextProperty, Property.getValue()?.ToString());
                    }
                }
                else if (controlDescriptor.Binding.DataType == "DATETIME")
                {
                    try
                    {
                        DateTime value = DateTime.MinValue;

                        // A failed parse leaves value at DateTime.MinValue, and that is the text
                        // an empty property shows.
                        if (DateTime.TryParse(Text, out value))
                        {
                            Property.setValue(value);
                        }
                        else
                        {
                            if (Property.isEmpty())
                            {
                                this.SetValue(TextBox.TextProperty, value.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.SetValue(TextBox.TextProperty, Property.getValue()?.ToString());
                    }
                }
                else
                {
                    // Text-like data types store exactly what was typed.
                    Property.setValue(Text);
                }
            }
            else
            {
                // Reached when there is no bound property or no descriptor binding. Uppercasing is
                // then applied to Text directly, since nothing is stored.
                if (controlDescriptor.ForceUppercase)
                {
                    this.SetValue(TextBox.TextProperty, Text.ToUpper());
                }
            }
        }

        /// <summary>
        /// The property name comes from the descriptor's binding, so tbc.Binding must be set.
        /// MinLines is the descriptor's Height rounded up (2.3 gives 3), while the pixel size comes
        /// from RenderHeight and RenderWidth.
        /// </summary>
        public static CertTextBoxControl BuildTextBox(TextBoxControl tbc, GarroraProperty property)
        {

            CertTextBoxControl tb = new CertTextBoxControl(tbc.Binding.PropertyName, property, tbc);
            // The constructor's SetBinding has already filled Text from getValue; this sets Text
            // again from the property's Value.
            tb.Text = property?.Value?.ToString();

            tb.Height = tbc.RenderHeight;
            tb.Width = tbc.RenderWidth;
            tb.MinLines = (int)Math.Ceiling(tbc.Height);
            // Single-line boxes neither wrap, scroll vertically nor accept Return; multi-line
            // boxes do all three.
            tb.TextWrapping = (!tbc.MultiLine) ? TextWrapping.NoWrap : TextWrapping.WrapWithOverflow;
            tb.VerticalScrollBarVisibility = (!tbc.MultiLine) ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Auto;
            tb.AcceptsReturn = tbc.MultiLine;


            Canvas.SetTop(tb, tbc.RenderLocationY);
            Canvas.SetLeft(tb, tbc.RenderLocationX);
            return tb;
        }

        public void RefreshBinding()
        {
            if (Property != null)
            {
                this.SetValue(TextBox.TextProperty, Property.getValue()?.ToString());
            }
        }
        /// <summary>
        /// Moves the change subscription from the old property to the new one, then refreshes Text.
        /// A null argument leaves the box unbound.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
            }
            Property = bindingProperty;
            if (Property != null)
            {
                Property.OnPropertyChanged += Property_OnPropertyChanged;
            }
            RefreshBinding();
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }
    }
}
