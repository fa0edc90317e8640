/*
 * A radio button that stands for one value of a GarroraProperty: it is checked when the property's
 * text equals the descriptor's Value, and checking it writes that Value to the property. Buttons
 * sharing the descriptor's Group exclude each other, so checking one unchecks the rest, and only
 * the newly checked button writes. The isSettingUp flag separates checks made by code from checks
 * made by the user, so building and refreshing never write back.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertRadioButton : RadioButton, IHasBinding
    {
        GarroraProperty Property;
        public BaseControl ControlDescriptor { get { return Button; } }
        GarroraRadioButton Button { get; set; }

        public bool IsUnlockable
        {
            get
            {
                if (Button == null)
                    return true;

                return Button.IsUnlockable;
            }
        }

        /// <summary>
        /// The name is read from the descriptor's binding, not from the bound property.
        /// </summary>
        public string PropertyName
        {
            get { return Button.Binding.PropertyName; }
        }


        /// <summary>
        /// isSettingUp is still true from its initializer here, so the initial check does not write
        /// to the property.
        /// </summary>
        public CertRadioButton(GarroraProperty property, GarroraRadioButton radio)
        {
            Button = radio;
            GroupName = radio.Group;
            if (property != null)
            {
                Property = property;
                if(property.getValue()?.ToString() == radio.Value)
                {
                    IsChecked = true;
                }
            }
            HorizontalContentAlignment = HorizontalAlignment.Center;
            isSettingUp = false;

        }
        bool isSettingUp = true;

        /// <summary>
        /// Locking disables the button outright rather than making it read-only.
        /// </summary>
        public void SetLocked(bool locked)
        {
            IsEnabled = !locked;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            
            base.OnUnchecked(e);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            if(!isSettingUp)
                CheckedChanged();
            base.OnChecked(e);
        }

        /// <summary>
        /// If setValue throws, the error is swallowed and the button stays checked.
        /// </summary>
        void CheckedChanged()
        {
            if(Property != null)
            {
                try
                {
                    Property.setValue(Button.Value);
                }catch(Exception ex)
                {
                }
               

            }
        }

       

        protected override void OnRender(DrawingContext drawingContext)
        {

            base.OnRender(drawingContext);
            }
        /// <summary>
        /// Refreshing after construction reapplies the check state from the property.
        /// </summary>
        public static CertRadioButton BuildTickBox(GarroraRadioButton tb, GarroraProperty property)
        {
            CertRadioButton cb = new CertRadioButton(property, tb)
            {
                Content = tb.Caption
            };
            Canvas.SetTop(cb, tb.RenderLocationY);
            Canvas.SetLeft(cb, tb.RenderLocationX);
            cb.RefreshBinding();
            return cb;
        }

        #region IHasBinding Members

        public void RefreshBinding()
        {
            if(Property!=null)
            {
                bool b = Property.getValue()?.ToString() == Button.Value;
                // The button is checked when the field's value, compared as text, equals this
                // button's Value. Refreshing the check state does not write back to the field.
                bool wasSettingUp = isSettingUp;
                // The previous flag is restored in finally, so a refresh during construction
                // leaves it true and a refresh afterwards leaves it false.
                isSettingUp = true;
                try
                {
                    this.SetValue(ToggleButton.IsCheckedProperty, b);
                }
                finally
                {
                    isSettingUp = wasSettingUp;
                }
            }
        }

        public void SetBinding(GarroraProperty bindingProperty)
        {
            Property = bindingProperty;
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }

        #endregion IHasBinding Members
    }
}
