/*
 * Edits a date, or a comma separated list of dates, bound to a GarroraProperty. It uses a text box
 * beside a calendar button that opens a DevExpress DateNavigator in a popup below it. Clicking a
 * day writes it into the text box, and every text change is pushed into the property by
 * TbEditValue_TextChanged. Property changes come back through OnPropertyChanged and
 * RefreshBinding. DateEditAllowMulti on the descriptor switches between appending dates and a
 * single date. The constructor runs BuildView before SetBinding because RefreshBinding writes to
 * the text box that BuildView creates.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using DevExpress.Xpf.Editors.DateNavigator;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertMultiDatePicker : StackPanel, IHasBinding
    {
        public string PropertyName { get; }

        private GarroraProperty Property { get; set; }

        private TextBox tbEditValue;
        private DefaultCertificateButton btnLookup;
        private System.Windows.Controls.Calendar calender;
        DateNavigator dateNav;
        Popup puContainer;
        private TextBoxControl textBoxControl;

        const int btnSize = 20;
        public BaseControl ControlDescriptor { get { return textBoxControl; } }
        public bool IsUnlockable { get { if (this.ControlDescriptor == null) { return true; } return ControlDescriptor.IsUnlockable; } }

        private Certificate cert;
        private SolidColorBrush sbForeground;
        public CertMultiDatePicker(GarroraProperty property, TextBoxControl tbControl, string proprtyName, Certificate cert)
        {
            this.PropertyName = proprtyName;
            this.cert = cert;
            this.textBoxControl = tbControl;
            this.BuildView();
            SetBinding(property);
            this.RefreshBinding();
        }

        /// <summary>
        /// Locking makes the text box read-only and disables the calendar button.
        /// </summary>
        public void SetLocked(bool locked)
        {
            tbEditValue.IsReadOnly = locked;
            btnLookup.IsEnabled = !locked;
        }

        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            RefreshBinding();
        }
        private SolidColorBrush GetIconForColour()
        {
            // A blank base colour falls back to black before parsing. The brush is cached after
            // the first call.
            if (sbForeground == null)
            {
                var colour = cert.Configuration.BaseColour;
                if (string.IsNullOrWhiteSpace(colour))
                {
                    colour = "#000000";
                }
                sbForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(colour);
            }
            return sbForeground;
        }
        private void BuildView()
        {
            this.Width = textBoxControl.RenderWidth;
            this.Height = textBoxControl.RenderHeight;

            Canvas.SetLeft(this, textBoxControl.RenderLocationX);
            Canvas.SetTop(this, textBoxControl.RenderLocationY);
            this.Orientation = System.Windows.Controls.Orientation.Horizontal;

            this.tbEditValue = new TextBox();
            this.btnLookup = new DefaultCertificateButton()
            {
                Width = btnSize,
                Height = textBoxControl.RenderHeight,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(0),
                CornerRadius = new Thickness(0),
                IconForeground = GetIconForColour(),
            };
            var lookupIcon = ControlHelper.TryFindIcon("CalanderRange");
            btnLookup.Icon = lookupIcon;
            btnLookup.Click += BtnLookup_Click;

            // The text box takes the width left beside the button, so a render width of 150 leaves
            // 150 - 20 = 130.
            this.tbEditValue.Width = textBoxControl.RenderWidth - btnSize;
            this.tbEditValue.Height = textBoxControl.RenderHeight;
            this.tbEditValue.TextChanged += TbEditValue_TextChanged;
            this.tbEditValue.Padding = new Thickness(0);
            this.tbEditValue.Margin = new Thickness(0);

            tbEditValue.Style = null;

            // In single date mode the box is read-only, so the date can only come from the popup
            // or the bound property.
            this.tbEditValue.IsReadOnly = !textBoxControl.DateEditAllowMulti;

            dateNav = new DateNavigator();
            dateNav.ShowTodayButton = true;
            dateNav.ShowWeekNumbers = true;
            dateNav.SelectedDatesChanged += DateNav_SelectedDatesChanged;
            dateNav.CalendarPadding = new Thickness(5);
            dateNav.MouseLeftButtonUp += DateNav_MouseLeftButtonUp;

            Border bd = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.White,
                Background = Brushes.White,
                Padding = new Thickness(0)
            };
            puContainer = new Popup();
            bd.Child = dateNav;
            puContainer.Child = bd;
            puContainer.PopupAnimation = PopupAnimation.Fade;
            // With StaysOpen false, the popup closes when the user clicks outside it. It opens
            // below the button.
            puContainer.StaysOpen = false;
            puContainer.Placement = PlacementMode.Bottom;
            puContainer.PlacementTarget = btnLookup;

            this.Children.Add(this.tbEditValue);
            this.Children.Add(this.btnLookup);
        }
        private void DateNav_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the first selected date is used. In multi mode it is appended after a comma
            // when the box already has text, so "x" becomes "x," followed by the date. Otherwise
            // it replaces the text, and the popup then closes.
            if (dateNav.SelectedDates != null && dateNav.SelectedDates.Count > 0)
            {
                if (textBoxControl.DateEditAllowMulti)
                {
                    var currentText = tbEditValue.Text;
                    if (!string.IsNullOrWhiteSpace(currentText))
                    {
                        tbEditValue.Text = currentText + "," + dateNav.SelectedDates[0].ToShortDateString();
                    }
                    else
                        tbEditValue.Text = dateNav.SelectedDates[0].ToShortDateString();
                }
                else
                    tbEditValue.Text = dateNav.SelectedDates[0].ToShortDateString();

                puContainer.IsOpen = false;
            }
        }
        private void DateNav_SelectedDatesChanged(object sender, EventArgs e)
        {
        }
        private void TbEditValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbEditValue != null)
            {
                if (this.Property != null)
                {
                    // Multi mode stores the raw text. Single mode stores text that matches a
                    // day/month/four-digit-year pattern with slashes in the current culture's
                    // short date form. An empty box is stored as an empty string, and any other
                    // text is stored unchanged.
                    if (textBoxControl.DateEditAllowMulti)
                    {
                        this.Property.setValue(tbEditValue.Text);
                    }
                    else
                    {
                        DateTime dtValue;
                        if (DateTime.TryParseExact(tbEditValue.Text, "dd/MM/yyyy", CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.None, out dtValue))
                        {
                            this.Property.setValue(dtValue.ToShortDateString());
                        }
                        else if (tbEditValue.Text.Length == 0)
                        {
                            this.Property.setValue("");
                        }
                        else
                        {
                            this.Property.setValue(tbEditValue.Text);
                        }
                    }
                }
            }
        }

        private void BtnLookup_Click(object sender, RoutedEventArgs e)
        {
            if (calender != null)
            {
                var DateBind = Property?.getValue() as DateTime?;
                if (DateBind.HasValue)
                {
                    calender.SelectedDate = DateBind.Value;
                }
                else
                {
                    calender.SelectedDate = null;
                }
            }
            // Each click toggles the popup open or closed.
            puContainer.IsOpen = !puContainer.IsOpen;
        }

        public GarroraProperty GetBinding()
        {
            return this.Property;
        }
        public void RefreshBinding()
        {
            if (this.Property != null)
            {
                // Multi mode shows the stored text as is. Single mode reformats a value matching
                // the day/month/year pattern to the short date form, shows any other value
                // unchanged, and shows an empty box for null.
                if (textBoxControl.DateEditAllowMulti)
                {
                    this.tbEditValue.Text = Property.getValue()?.ToString();
                }
                else
                {
                    DateTime dtValue;
                    if (DateTime.TryParseExact(Property.getValue()?.ToString(), "dd/MM/yyyy", CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.None, out dtValue))
                    {
                        this.tbEditValue.Text = dtValue.ToShortDateString();
                    }
                    else
                        this.tbEditValue.Text = Property.getValue() != null ? Property.getValue().ToString() : "";
                }

            }
        }

        public void SetBinding(GarroraProperty bindingProperty)
        {
            // Detaches from the previous property before attaching to the new one, so a rebound
            // control stops following the old property.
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
    }
}
