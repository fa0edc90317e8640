using NorvaRo.Controls.GarroraNumericUpDownControl;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using cc = Garrora.CertificateBuilder.Core;
using cdc = Garrora.CertificateBuilder.Core.Controls;


namespace NorvaRo.Controls
{
    public class CertNumericUpDown : NumericUpDownControl, IHasBinding
    {
        /// <summary>
        /// Field with a label if needed
        /// </summary>
        string _propertyName;

        #region IHasBinding Members
        /// <summary>
        /// Sets the binding to a new property
        /// </summary>
        /// <param name="bindingProperty"></param>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            this.Property = bindingProperty;
        }

        /// <summary>
        /// Binding property
        /// </summary>
        GarroraProperty Property = null;
        /// <summary>
        /// Returns the binded property
        /// </summary>
        /// <returns></returns>
        public GarroraProperty GetBinding()
        {
            return this.Property;
        }
        #endregion

        /// <summary>
        /// The control descriptor object for this text box
        /// </summary>
        private cdc.TextBoxControl controlDescriptor;

        /// <summary>
        /// Returns the descriptor object associated with this control. Denoting datatype, attributes, labels etc.
        /// </summary>
        public cdc.BaseControl ControlDescriptor
        {
            get { return controlDescriptor; }
        }
        /// <summary>
        /// Defines if this is an unlockable control (i.e. a certification status field) or not
        /// <para>This is set in the database via the isUnlockable boolean column</para>
        /// </summary>
        public bool IsUnlockable
        {
            // With no descriptor the control counts as unlockable; otherwise the descriptor
            // decides.
            get
            {
                if (controlDescriptor == null)
                    return true;
                else
                    return this.ControlDescriptor.IsUnlockable;
            }
        }
        /// <summary>
        /// Exposes the PropertyName field to the calling code.
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }
        /// <summary>
        /// Basic constructor
        /// </summary>
        public CertNumericUpDown()
        {
            HideUpDownButtons = false;
        }
        /// <summary>
        /// Sets this control to locked
        /// </summary>
        /// <param name="locked"></param>
        public void SetLocked(bool locked)
        {
            IsReadOnly = locked;
        }

        /// <summary>
        /// Selects the whole value on focus so typing replaces it instead of inserting into it.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            SelectAll();
            base.OnGotFocus(e);
        }
        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="propertyName">Name of the property this control is bound to</param>
        /// <param name="property">Property object this control will be bound to</param> 
        /// <param name="tbc">Control descriptor object associated with this control</param>
        /// <param name="refreshBinding">Allows the Constructor to be force told to not set the initial binding</param>
        public CertNumericUpDown(String propertyName, Garrora.CertificateBuilder.Core.CertificateCore.GarroraProperty property, cdc.TextBoxControl tbc, bool refreshBinding = true)
            : this()
        {
            controlDescriptor = tbc;
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;

            _propertyName = propertyName;
            this.Property = property;
            // BuildNumericUpDown passes false here because it sets Value itself from the parsed
            // property and then refreshes at the end.
            if (refreshBinding)
                RefreshBinding();

            //Add value change handler
            if (this.Property != null)
            {
                // Subscribed after the initial refresh, so the first value is read directly rather
                // than through a change notification.
                Property.OnPropertyChanged += new cc.CertificateCore.GarroraPropertyChangedNotificationHandler(Property_OnPropertyChanged);
            }
        }

        #region Event handlers

        /// <summary>
        /// Event Handler for when the binding property value changes
        /// </summary>
        /// <param name="property"></param>
        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            // Round-trips through text to reach a double; a null value or non-numeric text gives 0,
            // as when the control is built.
            this.SetValue(NumericUpDownControl.ValueProperty, double.TryParse(this.Property.getValue()?.ToString(), out double d) ? d : 0);
        }
        /// <summary>
        /// Event Handler for when the value of this control changes
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnValueChanged(double? oldValue, double? newValue)
        {
            if (Property != null)
            {
                // Integer properties receive a whole number; Convert.ToInt32 rounds half to even,
                // e.g. 2.5 becomes 2, and a null value gives 0.
                if (Property.Value is int)
                {
                    try
                    {
                        int val = Convert.ToInt32(newValue);
                        // The false flag is passed on every write from this control, presumably so
                        // the change does not echo back through OnPropertyChanged.
                        Property.setValue(val, false);
                    }
                    catch (Exception)
                    {
                        // On a failed conversion such as overflow, the control is reset to the
                        // property's current value instead of writing to it.
                        SetValue(NumericUpDownControl.ValueProperty, Convert.ToDouble(this.Property.getValue()));
                    }
                }
                else
                {
                    Property.setValue(newValue, false);
                }
            }
            base.OnValueChanged(oldValue, newValue);
        }
        
        /// <summary>
        /// Overridden OnRender.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a new NumericUpDownControl object
        /// </summary>
        /// <param name="tbc">The descriptor object for this certification control</param>
        /// <param name="property">The garrora property object this will be bound to</param>
        /// <returns>A new certification textbox.</returns>
        public static CertNumericUpDown BuildNumericUpDown(cdc.TextBoxControl tbc, Garrora.CertificateBuilder.Core.CertificateCore.GarroraProperty property)
        {
            // Starts as a whole-number spinner stepping by 1; only DECIMAL and FLOAT bindings
            // switch to decimals below.
            var cntrl =
                    new CertNumericUpDown(
                        tbc.Binding.PropertyName,
                        property,
                        tbc, false
                        )
                    {
                        Width = tbc.RenderWidth,
                        Interval = 1,
                        HasDecimals = false
                    };
            if (tbc.Binding.DataType == "DECIMAL" || tbc.Binding.DataType == "FLOAT")
            {
                cntrl.Interval = .1;
                cntrl.HasDecimals = true;

                if (property != null)
                {
                    double d = 0;
                    // Unparseable stored values fall back to 0, and that 0 is written to the
                    // property via OnValueChanged.
                    if (double.TryParse(property.Value?.ToString(), out d))
                    {
                        cntrl.Value = d;
                    }
                    else
                    {
                        cntrl.Value = 0;
                    }
                }
            }
            else
            {
                if (property != null)
                {
                    int d = 0;
                    // An integer field holding text such as "3.0" fails int parsing and is shown
                    // as 0.
                    if (int.TryParse(property.Value?.ToString(), out d))
                    {
                        cntrl.Value = d;
                    }
                    else
                    {
                        cntrl.Value = 0;
                    }
                }
            }

            cntrl.SetValue(Canvas.LeftProperty, (double)tbc.RenderLocationX);
            cntrl.SetValue(Canvas.TopProperty, (double)tbc.RenderLocationY);

            // Final sync from the property, which by now holds the parsed value or the 0 fallback.
            cntrl.RefreshBinding();

            return cntrl;
        }


        /// <summary>
        /// Manual Refreshing of the Binding, called from parent control
        /// </summary>
        public void RefreshBinding()
        {
            if (this.Property != null)
                this.SetValue(NumericUpDownControl.ValueProperty, double.TryParse(this.Property.getValue()?.ToString(), out double d) ? d : 0);
        }

        #endregion
    }
}
