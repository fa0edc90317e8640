/*
 * Wraps a WPF DatePicker around a GarroraProperty and keeps the two in step. Property changes
 * arrive through OnPropertyChanged and rewrite Text via RefreshBinding, while date picks go back
 * to the property through OnSelectedDateChanged as a short date string. BuildDatePicker is the
 * factory that seeds SelectedDate from the property and sizes and places the picker on a canvas.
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
    public class CertDatePicker : DatePicker, IHasBinding
    {
        private string _propertyName;

        private GarroraProperty Property;
        private TextBoxControl descriptor;

        public bool IsUnlockable { get { return true; } }
        public BaseControl ControlDescriptor { get { return this.descriptor; } }
        public string PropertyName { get { return _propertyName; } }

        public void SetLocked(bool Locked)
        {
            this.IsEnabled = !Locked;
        }

        public CertDatePicker(string propertyName, GarroraProperty property, TextBoxControl tb)
        {
            this.descriptor = tb;
            this._propertyName = propertyName;
            this.SetBinding(property);
            if (property != null)
            {
                this.SetValue(DatePicker.TextProperty, Property.getValue()?.ToString());
            }
            SelectedDateFormat = DatePickerFormat.Short;
        }

        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            this.RefreshBinding();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// There are three cases. With a date and a bound property, Text is parsed and stored in
        /// short date form, and a parse failure puts the property's current value back into Text.
        /// With no date, the property is set to null and Text is emptied. With a date but no
        /// property, Text is reapplied. The base call comes last, so SelectedDateChanged
        /// subscribers see the property already updated.
        /// </summary>
        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            if (SelectedDate.HasValue && Property != null)
            {
                try
                {
                    DateTime DTPicked = DateTime.Parse(this.Text);
                    Property.setValue(DTPicked.ToShortDateString());
                }
                catch (Exception Exc)
                {
                    this.SetValue(DatePicker.TextProperty, Property.getValue()?.ToString());
                }
            }
            else if (!SelectedDate.HasValue)
            {
                Property?.setValue(null);
                this.SetValue(DatePicker.TextProperty, "");
            }
            else
            {
                this.SetValue(DatePicker.TextProperty, this.Text);
            }
            base.OnSelectedDateChanged(e);
        }

        public static CertDatePicker BuildDatePicker(TextBoxControl tbc, GarroraProperty property)
        {
            DateTime? dPropertyValue = null;
            DateTime dtParse;
            // A null property, or a value that does not parse, leaves SelectedDate null, so the
            // picker starts empty.
            if (DateTime.TryParse(property?.Value?.ToString(), out dtParse))
            {
                dPropertyValue = dtParse;
            }
            CertDatePicker picker = new CertDatePicker(tbc.Binding.PropertyName, property, tbc);
            // Assigning a parsed date goes through OnSelectedDateChanged, which stores it back
            // into the bound property in short date form.
            picker.SelectedDate = dPropertyValue;
            picker.Width = (double)tbc.RenderWidth;
            picker.Height = (double)tbc.RenderHeight;
            Canvas.SetLeft(picker, (double)tbc.RenderLocationX);
            Canvas.SetTop(picker, (double)tbc.RenderLocationY);
            return picker;
        }

        public void RefreshBinding()
        {
            if (this.Property != null)
            {
               this.SetValue(DatePicker.TextProperty, Property.getValue()?.ToString());
            }
        }

        public void SetBinding(GarroraProperty bindingProperty)
        {
            // The old property's handler is removed before the new one is attached, so only the
            // current property can refresh this picker.
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
            }
            Property = bindingProperty;
            if (this.Property != null)
            {
                Property.OnPropertyChanged += Property_OnPropertyChanged;
            }

            this.RefreshBinding();
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }
    }
}
