/*
 * Shows a reminder panel whose cards come from ReminderPanelModel. Its handlers turn clicks into
 * reminder-service calls: snooze or dismiss one card's reminder, snooze all reminders, or dismiss
 * all, with delays given in minutes. Double-clicking a certificate reminder card opens its edit
 * dialog. Closing the window only hides it, so the same instance can be shown again at the
 * bottom-right of the work area.
 */
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using WelviMex.Models;
using WelviMex.Views.Reminders;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Garrora.Reminders.ReminderAcknowledgement;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for ReminderPopUpWindow.xaml
    /// </summary>
    public partial class ReminderPopUpWindow : GarroraBaseWindow
    {
        public ReminderPanelModel Model { get; set; }

        public ReminderPopUpWindow(Garrora.Reminders.ReminderAcknowledgement ra)
        {
            Model = new ReminderPanelModel();

            DataContext = Model;

            InitializeComponent();
        }

        /// <summary>
        /// Cancelling the close and collapsing the window keeps the object alive, so callers can
        /// show it again instead of creating a new one.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Collapsed;
        }

        private void lCertDescription_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked TextBlock's Tag carries the certificate info; a Tag of any other type is
            // ignored.
            if (sender is TextBlock tb)
            {
                if (tb.Tag is ReminderPanelCardModel.CertificateInfo cert)
                {
                    Model.OpenCertificate(cert.ID);
                }
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks act, and only on cards whose reminder wraps a
            // TCertificateReminder.
            if (e.ClickCount == 2)
            {
                if (sender is Grid g)
                {
                    if (g.DataContext is ReminderPanelCardModel remPanel)
                    {
                        if (remPanel.Reminder.ForeignObject is TCertificateReminder cert)
                        {
                            ReminderWindow win = new ReminderWindow(new CertificateReminderModel(cert));
                            var dr = win.ShowDialog();

                            // A true dialog result asks the application container to prompt the
                            // reminder window again.
                            if (dr == true)
                            {
                                App.ApplicationContainer.PromptReminderWindow();
                            }
                        }
                    }
                }

            }
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (mi.DataContext is ReminderPanelCardModel remPanel)
                {
                    // The MenuItem's Tag names an eReminderActions member, and a Tag that does not
                    // parse does nothing. Delays are in minutes: 60 for one hour and 1440 (24 ×
                    // 60) for one day.
                    if (Enum.TryParse(mi.Tag.ToString(), out eReminderActions action))
                    {
                        switch (action)
                        {
                            case eReminderActions.Snooze5Mins:
                                App.ApplicationContainer.ReminderService.SnoozeSingle(remPanel.Reminder, 5);
                                break;
                            case eReminderActions.Snooze1Hour:
                                App.ApplicationContainer.ReminderService.SnoozeSingle(remPanel.Reminder, 60);
                                break;
                            case eReminderActions.Snooze1Day:
                                App.ApplicationContainer.ReminderService.SnoozeSingle(remPanel.Reminder, 1440);
                                break;
                            case eReminderActions.Dismiss:
                                App.ApplicationContainer.ReminderService.DismissSingle(remPanel.Reminder);
                                break;
                        }
                    }
                }
            }
        }

        private void btnSnoozeDismiss_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                // Applies to all reminders. A Dismiss tag has no case here; dismissing all
                // reminders goes through GarroraPrimaryButton_Click.
                if (Enum.TryParse(mi.Tag.ToString(), out eReminderActions action))
                {
                    switch (action)
                    {
                        case eReminderActions.Snooze5Mins:
                            App.ApplicationContainer.ReminderService.SnoozeAll(5);
                            break;
                        case eReminderActions.Snooze1Hour:
                            App.ApplicationContainer.ReminderService.SnoozeAll(60);
                            break;
                        case eReminderActions.Snooze1Day:
                            App.ApplicationContainer.ReminderService.SnoozeAll(1440);
                            break;
                    }
                }
            }
        }

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.ReminderService.DismissAll();
        }

        /// <summary>
        /// Places the window in the bottom-right corner of the work area, which excludes the
        /// taskbar. For a work area ending at 1920 by 1040 and a 400 by 300 window, Left becomes
        /// 1520 and Top becomes 740; Width and Height must hold numbers rather than auto.
        /// </summary>
        public void SetPosition()
        {
            Rect workingArea = SystemParameters.WorkArea;
            Left = workingArea.Right - Width;
            Top = workingArea.Bottom - Height;
        }

        /// <summary>
        /// Positioning on Loaded means Width and Height already hold their XAML values.
        /// </summary>
        private void CustomWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetPosition();
        }
    }
}
