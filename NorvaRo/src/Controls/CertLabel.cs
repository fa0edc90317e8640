using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using cc = Garrora.CertificateBuilder.Core;
using cdc = Garrora.CertificateBuilder.Core.Controls;

namespace NorvaRo.Controls
{
    /// <summary>
    /// This class will define the basic properties and methods for the Certification labels
    /// </summary>
    public class CertLabel : System.Windows.Controls.TextBlock, IHasBinding, IDisposable
    {
        /// <summary>
        /// The label descriptor field
        /// </summary>
        private cc.Controls.LabelControl lbDescriptor;

        /// <summary>
        /// Boolean to define if this is an unlockable element
        /// </summary>
        public bool IsUnlockable { get { return false; } }

        /// <summary>
        /// Returns the Descriptor object associated with this Certification Object
        /// </summary>
        public cc.Controls.BaseControl ControlDescriptor
        {
            get { return lbDescriptor; }
        }

        /// <summary>
        /// Shorthand for getting the label descriptors ID
        /// </summary>
        public string LabelID
        {
            get
            {
                if (lbDescriptor != null)
                    return lbDescriptor.ID;
                else
                    return "";
            }
        }

        string _propertyName;
        /// <summary>
        /// The string associated with this label, is is simply the combined table name and column name E.g TableName.ColumnName
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// Method to lock this control (i.e. render it un-editable)
        /// </summary>
        /// <param name="locked"></param>
        public void SetLocked(bool locked)
        {
            this.IsEnabled = (!locked);
        }

        /// <summary>
        /// Binding Property
        /// </summary>
        GarroraProperty Property = null;

        /// <summary>
        /// Basic constructor for the label
        /// </summary>
        /// <param name="propertyName">THe property name that will determine which column from the database is displayed</param>
        /// <param name="property">The garrora property object</param>
        public CertLabel(string propertyName, GarroraProperty property) : this(propertyName, property, null) { }

        /// <summary>
        /// Builds a new Cet Label
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="property">Garrora Property object to bind to</param>
        /// <param name="lbControl">Label descriptor object to bind to</param>
        public CertLabel(string propertyName, GarroraProperty property, cc.Controls.LabelControl lbControl)
        {
            lbDescriptor = lbControl;
            _propertyName = propertyName;
            this.Property = property;

            if (property != null)
            {
                // Shows the bound value first, but when a descriptor is also supplied its static
                // text overwrites it below, until the property next changes.
                this.SetValue(TextBlock.TextProperty, property.getValue()?.ToString());
                // Subscribes so the label follows later changes; SetBinding and Dispose detach
                // this same handler, so it must stay a named method.
                Property.OnPropertyChanged += new Garrora.CertificateBuilder.Core.CertificateCore.GarroraPropertyChangedNotificationHandler(Property_OnPropertyChanged);
            }

            if (lbControl != null)
            {
                this.Padding = new Thickness(0);
                this.Text = lbControl.Text;
                // Auto-sized labels keep WPF's measured size; only fixed-size descriptors force
                // the stored render dimensions.
                if (!lbControl.AutoSize)
                {
                    this.Height = lbControl.RenderHeight;
                    this.Width = lbControl.RenderWidth;
                }
               
                this.SetValue(Canvas.TopProperty, (double)lbControl.RenderLocationY);
                this.SetValue(Canvas.LeftProperty, (double)lbControl.RenderLocationX);
                this.FontFamily = new System.Windows.Media.FontFamily(lbControl.FontName);
                // Converts the stored point size to WPF device-independent units at 96 per inch,
                // e.g. 12 pt becomes 16.
                this.FontSize = (lbControl.FontSize / 72f) * 96f;
                // Italic in the stored style is rendered as oblique; other style flags such as
                // underline are not carried over.
                this.FontStyle = lbControl.FontStyle.HasFlag(System.Drawing.FontStyle.Italic) ? FontStyles.Oblique : FontStyles.Normal;
                this.FontWeight = lbControl.FontStyle.HasFlag(System.Drawing.FontStyle.Bold) ? FontWeights.Bold : FontWeights.Normal;

            }
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Handler for binding value changed.
        /// </summary>
        /// <param name="property"></param>
        private void Property_OnPropertyChanged(Garrora.CertificateBuilder.Core.CertificateCore.GarroraProperty property)
        {
            this.SetValue(TextBlock.TextProperty, property.getValue()?.ToString());
        }
        public CertLabel() { }

        #region IHasBinding Members
        /// <summary>
        /// Refreshes the binding
        /// </summary>
        public void RefreshBinding()
        {
            // Unlike the constructor and SetBinding, a null value leaves the current text in place
            // rather than clearing it.
            if (this.Property != null && Property.getValue() != null)
                this.SetValue(TextBlock.TextProperty, Property.getValue().ToString());
        }

        /// <summary>
        /// Sets a binding to a new property
        /// </summary>
        /// <param name="bindingProperty">Property to bind to</param>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            // Detaches from the old property before switching, so a rebound label is not updated
            // by two sources.
            if (this.Property != null)
                Property.OnPropertyChanged -= Property_OnPropertyChanged;

            this.Property = bindingProperty;

            if (this.Property != null)
            {
                 this.SetValue(TextBlock.TextProperty, this.Property.getValue()?.ToString());
                this.Property.OnPropertyChanged+= Property_OnPropertyChanged;
            }
        }

        /// <summary>
        /// Returns the Garrora Property associated with this label
        /// </summary>
        /// <returns></returns>
        public GarroraProperty GetBinding()
        {
            return this.Property;
        }

        /// <summary>
        /// Disposes the bound property as well as unsubscribing, so a property shared with other
        /// controls is disposed for them too.
        /// </summary>
        public void Dispose()
        {
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
                Property.Dispose();
            }
        }
        #endregion
    }

}
