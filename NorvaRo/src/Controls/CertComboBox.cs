/*
 * Shows a dropdown of predefined or looked-up entries and keeps the chosen entry in step with one
 * GarroraProperty. BuildComboBox fills the items from one of two sources and preselects the entry
 * whose value text matches the property. The first source is a blank entry followed by the
 * key/value pairs of the certificate property named by LookupDataSource; the second is the
 * control's own Values. Picking an entry passes its Value to setValue; when free input is allowed,
 * typed text is written instead through the TextChanged handler. RefreshBinding works the other
 * way, reading the property and then reselecting or retyping to match.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NorvaRo.Controls
{
    public class CertComboBox : ComboBox, IHasBinding
    {
        string _propertyName;
        private PredefiedDropdownControl controlDescriptor { get; set; }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public BaseControl ControlDescriptor
        {
            get
            {
                return controlDescriptor;
            }
        }

        /// <summary>
        /// A box with no descriptor counts as unlockable.
        /// </summary>
        public bool IsUnlockable
        {
            get
            {
                if (ControlDescriptor == null)
                    return true;

                return ControlDescriptor.IsUnlockable;
            }
        }
        GarroraProperty Property;

        public CertComboBox(string propertyName, GarroraProperty property, PredefiedDropdownControl control)
        {
            controlDescriptor = control;
            _propertyName = propertyName;
            Property = property;
            // Only an editable box has a text box whose TextChanged bubbles up here, so the
            // handler is hooked only when free input is allowed.
            if(control.AllowFreeInput)
            {
                AddHandler(TextBoxBase.TextChangedEvent,new TextChangedEventHandler(TextChangedHandler));
               
            }

            // This runs before BuildComboBox adds any items, so for a fixed list no entry can
            // match yet and the selection is cleared; BuildComboBox selects the match afterwards.
            RefreshBinding();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up) // up and down fuck the selection
            { e.Handled = true; return; }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Opening the list moves the selection to the first entry, which is the blank one when
        /// items come from a lookup. The flag makes OnSelectionChanged return at once, so this
        /// neither writes to the property nor raises SelectionChanged.
        /// </summary>
        protected override void OnDropDownOpened(EventArgs e)
        {
            disableSelectionChange = true;
            SelectedIndex = 0;
            disableSelectionChange = false;
            base.OnDropDownOpened(e);
        }
        bool disableSelectionChange = false;
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (disableSelectionChange)
                return;

            // A locked box ignores the change, and because it returns before the base call, no
            // SelectionChanged is raised.
            if (IsReadOnly)
                return;

            if (Property != null)
            {
                try {
                    // Only PredefiedDropdownControlValue items carry a value to store; any other
                    // item leaves the property untouched.
                    if (SelectedItem is PredefiedDropdownControlValue)
                    {
                        PredefiedDropdownControlValue pdcv = (PredefiedDropdownControlValue)SelectedItem;
                        Property.setValue(pdcv.Value);
                    }
                } catch(Exception ex)
                {
                    // If the property rejects the value, the selection is set back to what the
                    // property currently holds.
                    SetValue(ComboBox.SelectedItemProperty, Property.getValue());
                }

            }
            else
            {
                SetValue(ComboBox.SelectedItemProperty, SelectedItem);
            }


            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Each edit is written straight through, so every keystroke in an editable box updates the
        /// property.
        /// </summary>
        private void TextChangedHandler(object sender, TextChangedEventArgs e)
        {
            if(controlDescriptor!=null)
            {
                if (controlDescriptor.AllowFreeInput)
                {
                    if (Property != null)
                    {
                        Property.setValue(Text);
                    }
                }

            }
        }

        public static CertComboBox BuildComboBox(PredefiedDropdownControl ddc, GarroraProperty property, Certificate c)
        {
            CertComboBox cb = new CertComboBox(ddc.Binding.PropertyName, property, ddc)
            {
                Width = ddc.RenderWidth,
                IsEditable = ddc.AllowFreeInput,
                controlDescriptor=ddc,
                IsTextSearchEnabled=true
               
            };
            Canvas.SetTop(cb, ddc.RenderLocationY);
            Canvas.SetLeft(cb, ddc.RenderLocationX);
            cb.DisplayMemberPath = "Display";
            // With a lookup source, the entries come from the certificate property of that name;
            // if no such property exists, the list stays empty.
            if (!string.IsNullOrWhiteSpace(ddc.LookupDataSource))
            {
                var prop = c.PropertyValues.Find(o => o.Name == ddc.LookupDataSource);
                if (prop != null)
                {
                    
                    // The blank entry lets the user choose no value, and it is also the entry that
                    // OnDropDownOpened selects.
                    PredefiedDropdownControlValue dv = new PredefiedDropdownControlValue {  Display="", Value=""}; // start with blank;
                    cb.Items.Add(dv);
                    foreach (CertificatePropertyValueContainer kv in prop.KeyValues)
                    {
                        var _pdcv = new PredefiedDropdownControlValue { Display = kv.Key, Value = kv.Value };
                        cb.Items.Add(_pdcv);
                        if (property != null)
                        {
                            // Values are compared as text, so a stored 5 matches an entry value
                            // "5". Selecting here goes through OnSelectionChanged, which passes
                            // that same value back to setValue. If several entries match, the last
                            // one stays selected.
                            if (property.Value?.ToString() == _pdcv.Value.ToString())
                            {
                                
                                cb.SelectedItem = _pdcv;
                            }
                        }

                    }

                }
            }
            else
            {
                // Without a lookup source, the descriptor's predefined Values are added as they
                // are, with no blank entry.
                foreach (var value in ddc.Values)
                {
                    cb.Items.Add(value);
                    if (property != null)
                    {
                        if (property.Value?.ToString() == value.Value.ToString())
                        {
                            
                            cb.SelectedItem = value;
                        }
                    }

                }

            }
            return cb;
        }



    
    #region IHasBinding Members

    /// <summary>
    /// For free input the property's text is shown. Otherwise the entry whose Value text equals the
    /// property's is selected, the last one if several match, and no match clears the selection.
    /// </summary>
    public void RefreshBinding()
        {
            if (controlDescriptor.AllowFreeInput)
            {
                if(Property!=null)
                    Text = Property.getValue()?.ToString();
            }
            else
            {
                if (Property != null)
                {
                    string current = Property.getValue()?.ToString();
                    object match = null;
                    foreach (object item in Items)
                    {
                        PredefiedDropdownControlValue pdcv = item as PredefiedDropdownControlValue;
                        if (pdcv != null && pdcv.Value?.ToString() == current)
                            match = item;
                    }
                    SetValue(ComboBox.SelectedItemProperty, match);
                }
            }
            
        }

        /// <summary>
        /// This only swaps the property; RefreshBinding must be called afterwards to show its
        /// value.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            Property = bindingProperty;
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }

        #endregion IHasBinding Members

        /// <summary>
        /// Locking makes the box read-only, which also makes OnSelectionChanged ignore changes.
        /// </summary>
        public void SetLocked(bool Locked)
        {
            IsReadOnly = Locked;
        }
    }
}
