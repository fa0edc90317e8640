/*
 * Builds the value editor for one certificate setting when the control is constructed.
 * CreateEditControl reads ValueType, and AdditionalControlType for reminder settings. It creates a
 * matching WPF control bound to the setting's DefaultValue and places it in column 1 of grmItems.
 * Date settings pair a DatePicker with a "Use current date" CheckBox. The box carries a
 * DateTimeWrapper in its Tag, so the shared Checked and Unchecked handlers can reach the picker
 * and the setting and write either the marker "TODAY" or today's date string into DefaultValue.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Garrora;
using Garrora.CertificateBuilder.Core.CertificateCore;
using NorvaRo.Controls;
using NorvaRo.Controls.GarroraNumericUpDownControl;
using WelviMex.Utilities;

#endregion

namespace WelviMex.Views.Settings.CertSettings
{
    public partial class CertSettingControl : UserControl
    {
        /// <summary>
        /// Order matters here: Setting must be stored before CreateEditControl reads it, and
        /// InitializeComponent must run first so that grmItems exists when editors are added to it.
        /// </summary>
        public CertSettingControl(CertificateSettingBase setting)
        {
            Setting = setting;

            InitializeComponent();

            CreateEditControl();

            // DataContext is the same object the generated controls use as their explicit binding
            // Source, so markup bindings and code bindings both edit one setting.
            DataContext = setting;
        }

        public CertificateSettingBase Setting { get; set; }

        private void CreateEditControl()
        {
            // A null setting leaves grmItems with no editor, and no exception is raised.
            if (Setting != null)
            {
                var type = Setting.ValueType;


                // ValueType is matched against exact upper-case strings, so any value other than
                // BOOLEAN or DATETIME, including STRING, falls to the default branch.
                switch (type)
                {
                    case "BOOLEAN":
                        var cbBoolean = new CheckBox();
                        // No Mode is given, so the binding uses IsChecked's default two-way mode,
                        // and each toggle writes back to DefaultValue.
                        cbBoolean.SetBinding(ToggleButton.IsCheckedProperty, new Binding
                        {
                            Source = Setting,
                            Path = new PropertyPath("DefaultValue")
                        });
                        Grid.SetColumn(cbBoolean, 1);
                        cbBoolean.Margin = new Thickness(5, 0, 0, 0);
                        grmItems.Children.Add(cbBoolean);
                        break;
                    case "DATETIME":

                        var spDate = new StackPanel
                        {
                            Orientation = Orientation.Vertical
                        };
                        Grid.SetColumn(spDate, 1);


                        var dtpDateTimePicker = new DatePicker();
                        dtpDateTimePicker.SetBinding(DatePicker.SelectedDateProperty, new Binding
                        {
                            Source = Setting,
                            Path = new PropertyPath("DefaultValue"),
                            StringFormat = "dd/MM/yyyy"
                        });

                        var useTodayCb = new CheckBox
                        {
                            Content = "Use current date"
                        };

                        var dateTimeWrapper = new DateTimeWrapper
                        {
                            Picker = dtpDateTimePicker,
                            Setting = Setting
                        };


                        // "TODAY" marks a setting that should use the current date. The initial
                        // check state is set before the handlers below are attached, so this
                        // assignment does not fire Cb_Checked or Cb_Unchecked and does not rewrite
                        // DefaultValue.
                        if (Setting.DefaultValue == "TODAY")
                        {
                            dtpDateTimePicker.IsEnabled = false;
                            useTodayCb.IsChecked = true;
                        }
                        else
                        {
                            dtpDateTimePicker.IsEnabled = true;
                            useTodayCb.IsChecked = false;
                        }

                        // Putting the wrapper in Tag lets one pair of handlers serve every date
                        // editor this control creates, without per-box closures.
                        useTodayCb.Tag = dateTimeWrapper;

                        useTodayCb.Checked += Cb_Checked;
                        useTodayCb.Unchecked += Cb_Unchecked;

                        Grid.SetColumn(useTodayCb, 1);

                        spDate.Children.Add(dtpDateTimePicker);
                        spDate.Children.Add(useTodayCb);
                        grmItems.Children.Add(spDate);
                        break;
                    default:
                        //If it hasn't been matched then we assume its a string
                        if (Setting is CertificateUserSetting)
                        {
                            //Create TextBox For User Defined Setting
                            var tbTextBox = new TextBox
                            {
                                AcceptsReturn = Setting.ValueType == "STRING",
                                HorizontalScrollBarVisibility = Setting.ValueType == "STRING"
                                    ? ScrollBarVisibility.Visible
                                    : ScrollBarVisibility.Hidden
                            };

                            if (Setting.ValueType == "STRING")
                            {
                                // MaxLines caps the box's visible height at 10 lines; longer text
                                // scrolls inside the box instead of growing the row.
                                tbTextBox.MaxLines = 10;
                            }

                            tbTextBox.SetBinding(TextBox.TextProperty, new Binding
                            {
                                Source = Setting,
                                Path = new PropertyPath("DefaultValue")
                            });

                            tbTextBox.Margin = new Thickness(5, 0, 0, 0);

                            Grid.SetColumn(tbTextBox, 1);
                            grmItems.Children.Add(tbTextBox);
                        }
                        else
                        {
                            //Its not user defined, its reminder setting
                            //lets create the controls for reminder
                            if (Setting is CertificateReminderSetting setting)
                            {
                                // Reminder settings choose their editor by AdditionalControlType
                                // rather than ValueType, and an unmatched type falls back to a
                                // text box.
                                var addControlType = setting.AdditionalControlType;


                                switch (addControlType)
                                {
                                    case "REMINDERDATE":

                                        var daysUpdown = new CertNumericUpDown();
                                        // Stepping by 1 with no decimals keeps the bound value to
                                        // whole numbers, for example 7 becomes 8 after one
                                        // up-click.
                                        daysUpdown.Interval = 1;
                                        daysUpdown.HasDecimals = false;
                                        daysUpdown.SetBinding(NumericUpDownControl.ValueProperty, new Binding
                                        {
                                            Source = Setting,
                                            Path = new PropertyPath("DefaultValue")
                                        });

                                        daysUpdown.HorizontalAlignment = HorizontalAlignment.Right;
                                        daysUpdown.Width = 80;

                                        daysUpdown.Margin = new Thickness(5, 0, 0, 0);

                                        Grid.SetColumn(daysUpdown, 1);
                                        grmItems.Children.Add(daysUpdown);
                                        break;
                                    case "REMINDERTYPE":

                                        // TryFindResource returns null when no "GarroraComboBox"
                                        // style is found, so the combo box falls back to its
                                        // default look instead of throwing.
                                        var cbReminderType = new ComboBox
                                        {
                                            Style = TryFindResource("GarroraComboBox") as Style
                                        };


                                        foreach (eCertificateReminderType enu in Enum.GetValues(
                                            typeof(eCertificateReminderType)).Cast<eCertificateReminderType>())
                                        {
                                            // The items are the Description() strings, not the
                                            // enum values, so DefaultValue must hold a description
                                            // text to match an item.
                                            cbReminderType.Items.Add(enu.Description());
                                        }


                                        // SelectedItem is first set from DefaultValue, and the
                                        // SelectedValue binding then keeps the two in sync. With
                                        // no SelectedValuePath set, SelectedValue is the selected
                                        // description string itself.
                                        cbReminderType.SelectedItem = Setting.DefaultValue;
                                        cbReminderType.SetBinding(Selector.SelectedValueProperty, new Binding
                                        {
                                            Source = Setting,
                                            Path = new PropertyPath("DefaultValue")
                                        });
                                        cbReminderType.Margin = new Thickness(5, 0, 0, 0);

                                        Grid.SetColumn(cbReminderType, 1);
                                        grmItems.Children.Add(cbReminderType);
                                        break;
                                    case "USER_SELECTOR":

                                        // This editor gets no binding to Setting here and can only
                                        // reach the setting through the DataContext that it
                                        // inherits from this control.
                                        var userSelection = new ReminderSettingsUserSelection();

                                        Grid.SetColumn(userSelection, 1);
                                        grmItems.Children.Add(userSelection);
                                        break;
                                    default:
                                        // This is the same text editor as the one built for
                                        // user-defined settings, with multi-line input only when
                                        // ValueType is "STRING".
                                        var tbReminderTextBox = new TextBox
                                        {
                                            AcceptsReturn = Setting.ValueType == "STRING",
                                            HorizontalScrollBarVisibility = Setting.ValueType == "STRING"
                                                ? ScrollBarVisibility.Visible
                                                : ScrollBarVisibility.Hidden
                                        };

                                        if (Setting.ValueType == "STRING")
                                        {
                                            tbReminderTextBox.MaxLines = 10;
                                        }

                                        tbReminderTextBox.SetBinding(TextBox.TextProperty, new Binding
                                        {
                                            Source = Setting,
                                            Path = new PropertyPath("DefaultValue")
                                        });

                                        tbReminderTextBox.Margin = new Thickness(5, 0, 0, 0);

                                        Grid.SetColumn(tbReminderTextBox, 1);
                                        grmItems.Children.Add(tbReminderTextBox);
                                        break;
                                }
                            }
                        }

                        // A setting that is neither a CertificateUserSetting nor a
                        // CertificateReminderSetting reaches this point with no editor added.
                        break;
                }
            }
        }

        /// <summary>
        /// Unticking re-enables the picker and replaces the "TODAY" marker with today's date,
        /// formatted in the current culture's short date pattern.
        /// </summary>
        private void Cb_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                if (cb.Tag is DateTimeWrapper wrapper)
                {
                    wrapper.Picker.IsEnabled = true;
                    wrapper.Setting.DefaultValue = DateTime.Now.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// Ticking disables the picker and stores the "TODAY" marker, which discards any date
        /// chosen earlier.
        /// </summary>
        private void Cb_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                if (cb.Tag is DateTimeWrapper wrapper)
                {
                    wrapper.Picker.IsEnabled = false;
                    wrapper.Setting.DefaultValue = "TODAY";
                }
            }
        }

        /// <summary>
        /// Pairs one date editor's picker with its setting so that the checkbox handlers can update
        /// both from the sender's Tag.
        /// </summary>
        private class DateTimeWrapper
        {
            internal DatePicker Picker { get; set; }
            internal CertificateSettingBase Setting { get; set; }
        }
    }
}
