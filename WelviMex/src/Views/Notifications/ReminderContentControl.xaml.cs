/*
 * Shows reminder cards from a ReminderPanelModel that is also the DataContext. A per-card menu
 * snoozes or dismisses one reminder through the application's reminder service, then removes the
 * card and stores how many cards remain. Three buttons snooze every reminder for 5 minutes, 1 hour
 * or 1 day. Clicking a certificate description opens that certificate.
 */
using Garrora.ControlLibrary.Panels;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Notifications
{
    /// <summary>
    /// Interaction logic for ReminderContentControl.xaml
    /// </summary>
    public partial class ReminderContentControl : UserControl, ISlidercontentControl, INotifyPropertyChanged
    {

        public ReminderPanelModel Model { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public ReminderContentControl()
        {
            InitializeComponent();

            // Model and DataContext are only created when this flag is set. Otherwise Model stays
            // null.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                Model = new ReminderPanelModel();
                DataContext = Model;
            }
        }

        private void btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
        }

        public void RefreshContent()
        {
        }

        public void SetContext(string context)
        {
        }

        /// <summary>
        /// Handles naviation to certificate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lCertDescription_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control != null)
            {
                // The clicked element's DataContext is the CertificateInfo item bound in the card
                // template.
                var caller = control.DataContext as ReminderPanelCardModel.CertificateInfo;
                if (caller != null)
                {
                    // Opens the certificate by its ID as an existing one, passing null for the
                    // remaining arguments.
                    App.ApplicationContainer.CertificateServices.OpenCertificate(caller.ID, null, eCertStatus.Existing, null);
                }
            }
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the action name, and its DataContext holds the card.
            var control = sender as MenuItem;
            if (control != null)
            {
                var caller = control.DataContext as ReminderPanelCardModel;
                
                if (caller != null)
                {
                    eReminderActions action = eReminderActions.Unknown;
                    // If parsing fails, the out value becomes the enum's zero value, overwriting
                    // the Unknown set above.
                    Enum.TryParse(control.Tag.ToString(), out action);

                    switch (action)
                    {
                        // Snooze lengths are in minutes: 5, 60, and 1440 (24 × 60) for one day.
                        case eReminderActions.Snooze5Mins:
                            App.ApplicationContainer.ReminderService.SnoozeSingle(caller.Reminder, 5);
                            break;
                        case eReminderActions.Snooze1Hour:
                            App.ApplicationContainer.ReminderService.SnoozeSingle(caller.Reminder, 60);
                            break;
                        case eReminderActions.Snooze1Day:
                            App.ApplicationContainer.ReminderService.SnoozeSingle(caller.Reminder, 1440);
                            break;
                        case eReminderActions.Dismiss:
                            App.ApplicationContainer.ReminderService.DismissSingle(caller.Reminder);
                            break;
                        case eReminderActions.Unknown:
                        default:
                            break;
                    }

                    // The card is removed whichever branch ran, so an unrecognised action hides
                    // the card without calling the service.
                    this.Model.ReminderCards.Remove(caller);

                    // Records the remaining card count. For example, dismissing one of three cards
                    // stores 2.
                    App.ApplicationContainer.LastSeenReminderCount = Model.ReminderCards.Count;
                }
            }
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BtnSnooze5Mins_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the per-card actions, this removes no cards from Model and leaves
            // LastSeenReminderCount unchanged.
            App.ApplicationContainer.ReminderService.SnoozeAll(5);
        }

        private void BtnSnooze1Hour_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.ReminderService.SnoozeAll(60);
        }

        private void BtnSnooze1Day_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.ReminderService.SnoozeAll(1440);
        }
    }
}
