using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls.ApplicationWindows;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// Changes one field of a completed (locked) certificate: the new value is entered with the
    /// reason for the change, and each changed property is written to the certificate's change
    /// log. Cancel puts the old values back.
    /// </summary>
    public class CertificateUnlockField : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        /// <summary>
        /// A property of the certificate that changed along with the unlocked field (a lookup
        /// fills its linked fields too), with the value it had before.
        /// </summary>
        public class SupportingProperty
        {
            public GarroraProperty Original { get; set; }
            public object OldValue { get; set; }
        }

        private readonly HelperWindowForm form;
        private readonly TextBox tbReason;
        private GarroraProperty property;
        private object oldValue;
        private int certificateID;
        private List<SupportingProperty> mapBefore = new List<SupportingProperty>();

        /// <summary>
        /// The other certificate properties the change altered; filled when OK is pressed.
        /// </summary>
        public List<SupportingProperty> SupportingProperies { get; } = new List<SupportingProperty>();

        public CertificateUnlockField()
        {
            form = new HelperWindowForm(this, "Unlock Field", Save);
            tbReason = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60 };
        }

        /// <summary>
        /// A cell of a table: the table's own editor for the column is bound to the cell.
        /// </summary>
        public void BuildWindow(LockPackage package, GarroraProperty binding, Certificate cert, CertificateBaseWindow owner, int certDataID)
        {
            var cell = package.OriginalProperty ?? binding;
            FrameworkElement editor = package.CreateControlFunc?.Invoke(package.TableColumn, cell);
            Build(package.Description ?? cell.PropertyName, cell, editor, cert, owner, certDataID);
        }

        /// <summary>
        /// A field of the certificate: its value is edited as text (a tick box for yes/no fields).
        /// </summary>
        public void BuildWindow(BaseControl descriptor, GarroraProperty binding, Certificate cert, CertificateBaseWindow owner, int certDataID)
        {
            Build(descriptor?.Binding?.PropertyName ?? binding.PropertyName, binding, null, cert, owner, certDataID);
        }

        private void Build(string caption, GarroraProperty binding, FrameworkElement editor, Certificate cert, CertificateBaseWindow owner, int certDataID)
        {
            property = binding;
            oldValue = binding.getValue();
            certificateID = certDataID;
            Owner = owner;
            Title = "Unlock " + caption;

            if (cert?.Map != null)
            {
                foreach (var p in cert.Map.PropertiesValues)
                {
                    if (p != binding)
                    {
                        mapBefore.Add(new SupportingProperty { Original = p, OldValue = p.getValue() });
                    }
                }
            }

            if (editor == null)
            {
                if (oldValue is bool ticked)
                {
                    var cb = new CheckBox { IsChecked = ticked };
                    cb.Click += (s, e) => property.setValue(cb.IsChecked == true);
                    editor = cb;
                }
                else
                {
                    var tb = new TextBox { Text = oldValue?.ToString() ?? "" };
                    tb.TextChanged += (s, e) => property.setValue(AsOldType(tb.Text));
                    editor = tb;
                }
            }
            form.Add(caption, editor);
            form.Add("Reason for the change", tbReason);
            Closed += (s, e) => { if (DialogResult != true) Revert(); };
        }

        /// <summary>
        /// The text typed as a value of the type the field held (a number stays a number); text
        /// that is not such a value is kept as text.
        /// </summary>
        private object AsOldType(string text)
        {
            if (oldValue == null || oldValue is string)
            {
                return text;
            }
            try
            {
                return System.Convert.ChangeType(text, oldValue.GetType());
            }
            catch (System.Exception)
            {
                return text;
            }
        }

        private void Save()
        {
            if (string.IsNullOrWhiteSpace(tbReason.Text))
            {
                MessageBox.Show("Enter the reason for the change.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            WriteLog(property.PropertyName, oldValue, property.getValue());
            foreach (var item in mapBefore)
            {
                if (!Equals(item.OldValue, item.Original.getValue()))
                {
                    SupportingProperies.Add(item);
                    WriteLog(item.Original.PropertyName, item.OldValue, item.Original.getValue());
                }
            }
            DialogResult = true;
        }

        private void WriteLog(string propertyName, object before, object after)
        {
            var log = new TCertificateChangeLog();
            log.Add();
            log.CertificateID = certificateID;
            log.PropertyName = propertyName;
            log.OriginalValue = before?.ToString();
            log.NewValue = after?.ToString();
            log.Reason = tbReason.Text.Trim();
            log.Update();
        }

        private void Revert()
        {
            property.setValue(oldValue);
            foreach (var item in mapBefore)
            {
                if (!Equals(item.OldValue, item.Original.getValue()))
                {
                    item.Original.setValue(item.OldValue);
                }
            }
        }
    }
}
