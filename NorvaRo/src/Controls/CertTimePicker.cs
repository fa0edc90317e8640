/*
 * A DevExpress date editor used as an hours-and-minutes field for one certificate property,
 * positioned on a Canvas from a TextBoxControl descriptor. The property's value is loaded as text
 * when the control is built or refreshed, and every DateTime change the editor reports is written
 * back to it. There is no subscription to the property, so outside changes appear only after
 * RefreshBinding.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    /// <summary>
    /// Time editor bound to a GarroraProperty. It shows only hours and minutes and writes every
    /// change back to that property.
    /// </summary>
    public class CertTimePicker : DevExpress.Xpf.Editors.DateEdit, IHasBinding
    {
        private string _propertyName;
        private GarroraProperty Property;
        private TextBoxControl timepickerDescriptor;

        public BaseControl ControlDescriptor
        {
            get { return timepickerDescriptor; }
        }

        public bool IsUnlockable
        {
            get
            {
                if (timepickerDescriptor == null)
                {
                    return true;
                }
                return timepickerDescriptor.IsUnlockable;
            }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        /// <summary>
        /// Loads the property's current value as the editor's text; nothing is loaded when property
        /// is null.
        /// </summary>
        public CertTimePicker(string propertyName, GarroraProperty property, TextBoxControl tbc)
        {
            this.timepickerDescriptor = tbc;

            this.Mask = "HH:mm";
            this.MaskUseAsDisplayFormat = true;

            this.StyleSettings = new DateEditPickerStyleSettings();

            this._propertyName = propertyName;
            Property = property;

            if (property != null)
            {
                SetValue(TextEditBase.TextProperty, Property.getValue()?.ToString());
            }
        }

        /// <summary>
        /// Locking makes the editor read-only rather than disabled.
        /// </summary>
        public void SetLocked(bool locked)
        {
            this.IsReadOnly = locked;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Each new DateTime goes to the bound property before the base handler runs; an unbound
        /// picker only updates itself.
        /// </summary>
        protected override void OnDateTimeChanged(DateTime oldDateTime, DateTime dateTime)
        {
            if (Property != null)
            {
                Property.setValue(dateTime, false);
            }
            base.OnDateTimeChanged(oldDateTime, dateTime);
        }

        /// <summary>
        /// If the property's Value parses as a DateTime, it becomes the editor's DateTime;
        /// otherwise the editor keeps what the constructor loaded. The descriptor supplies the
        /// property name, size and Canvas position, so tbc and its Binding must not be null.
        /// </summary>
        public static CertTimePicker BuildDatePicker(TextBoxControl tbc, GarroraProperty property)
        {
            DateTime dt;
            DateTime? res = null;
            if (DateTime.TryParse(property?.Value?.ToString(), out dt))
            {
                res = dt;
            }
            var newControl = new CertTimePicker(tbc.Binding.PropertyName, property, tbc);
            if (res.HasValue)
            {
                newControl.DateTime = res.Value;
            }

            newControl.Width = tbc.RenderWidth;
            newControl.Height = tbc.RenderHeight;
            Canvas.SetLeft(newControl, tbc.RenderLocationX);
            Canvas.SetTop(newControl, tbc.RenderLocationY);

            return newControl;
        }

        public void RefreshBinding()
        {
            if (Property != null)
            {
                SetValue(TextEditBase.TextProperty, Property.getValue()?.ToString());
            }
        }

        /// <summary>
        /// Any property, including null, replaces the current one. With null the refresh does
        /// nothing, and later edits are no longer written anywhere.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            Property = bindingProperty;
            RefreshBinding();
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }
    }
}
