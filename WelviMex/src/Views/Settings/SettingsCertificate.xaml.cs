/*
 * Shows and edits per-certificate-type settings, keeping one CertSettingwrapper per certificate
 * schema in SettingsWrapper. LoadSettings reads user and reminder records on a BackgroundWorker
 * and groups them by schema; the completion handler publishes the list, places the card control
 * and selects its first card. Each card selection finds or creates the wrapper for that card's
 * schema, hooks its reminder change events and shows or hides the tabs according to the
 * application mode and whether the wrapper has settings. Save, cancel and dispose pass on to the
 * wrappers, and the reminder control's apply-to-all action copies the selected reminder setup to
 * other chosen templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.ComponentModel;
using WelviMex.Views.Certificates;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using NorvaRo.Support;
using WelviMex.Views.Certificates.Create;
using Garrora.Data;
using WelviMex.Views.Settings.CertSettings;
using DevExpress.Xpf.LayoutControl;

namespace WelviMex.Views.Settings
{
                /// <summary>
    /// Interaction logic for SettingsCertificate.xaml
    /// </summary>
    public partial class SettingsCertificate : UserControl, INotifyPropertyChanged, IDefaultSettings, IDisposable
    {
        public String SelectedCertDescription { get { return _SelectedCertDescription; }
            set { _SelectedCertDescription = value; OnPropertyChanged("SelectedCertDescription"); }
        }
        private String _SelectedCertDescription = "";
        public BindingList<CertSettingwrapper> SettingsWrapper { get { return _SettingsWrapper; }
            set { _SettingsWrapper = value; OnPropertyChanged("SettingsWrapper"); }
        }
        private BindingList<CertSettingwrapper> _SettingsWrapper;
        public CertSettingwrapper SelectedWrapper { get { return _SelectedWrapper; }
            set { _SelectedWrapper = value; OnPropertyChanged("SelectedWrapper"); }
        }
        private CertSettingwrapper _SelectedWrapper;
        public bool IsLoading { get { return (_IsLoading); }
            set { _IsLoading = value; OnPropertyChanged("IsLoading"); }
        }
        private bool _IsLoading;

        /// <summary>
        /// Set by the wrapper and reminder change callbacks, and cleared only by CancelSettings;
        /// OnPropertyChanged here does not touch it.
        /// </summary>
        public bool IsChanged { get; set; }
        /// <summary>
        /// Created up front but shown in CardPanel only after loading succeeds.
        /// </summary>
        CertificateCardsControl cardControl = new CertificateCardsControl(eCertificateCardSource.CertificateSettings);

        public SettingsCertificate()
        {
            InitializeComponent();
            // Hides the reminders tab in Device mode; OnSelectionChanged collapses it again on
            // each selection.
            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
            {
                // Selecting a card collapses this tab again in Device mode.
                tiReminders2.Visibility = Visibility.Hidden;
            }

            cardControl.OnSelectionChanged = OnSelectionChanged;
            this.DataContext = this;
            // The reminder control's apply-to-all action opens the template chooser in
            // ApplyToOtherTyppes.
            reminderSettingsControl.OnApplyToAllAction = new Action(ApplyToOtherTyppes);
        }

        /// <summary>
        /// SaveSettings and CancelSettings iterate SettingsWrapper, which stays null until the
        /// worker's DoWork has assigned it.
        /// </summary>
        public void LoadSettings()
        {
            var bkworker = new System.ComponentModel.BackgroundWorker();
            bkworker.DoWork += BkWorker_DoWork;
            bkworker.RunWorkerCompleted += BkWorker_RunWorkerCompleted;
            this.IsLoading = true;
            bkworker.RunWorkerAsync();
        }

        /// <summary>
        /// When the worker is started from the UI thread this runs on that thread, so raising
        /// change notifications and touching controls here is allowed.
        /// </summary>
        private void BkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // Incomplete settings are neither shown nor saved.
                this._SettingsWrapper = new BindingList<CertSettingwrapper>();
                this.OnPropertyChanged("SettingsWrapper");
                this.IsLoading = false;
                MessageBox.Show(e.Error.Message, "Settings", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // DoWork assigned the backing field without notification, so the change is announced
            // here.
            this.OnPropertyChanged("SettingsWrapper");
            CardPanel.Content = cardControl;
            this.IsLoading = false;
            cardControl.SelectFirstCard();
        }

        /// <summary>
        /// Merges records by schema: a CertUserSetting record and a CertReminderSettings record
        /// with the same SchemaGuid both deserialize into one wrapper.
        /// </summary>
        private void BkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<TAuxiliaryData> records = new List<TAuxiliaryData>();
            records.AddRange(TAuxiliaryData.GetList(TAuxiliaryData.eAuxiliaryDataType.CertUserSetting));
            records.AddRange(TAuxiliaryData.GetList(TAuxiliaryData.eAuxiliaryDataType.CertReminderSettings));

            List<CertSettingwrapper> list = new List<CertSettingwrapper>();
            try
            {
                foreach (TAuxiliaryData auxSetting in records)
                {
                    var item = list.Find(o => o.SchemaGUID == auxSetting.SchemaGuid);
                    if (item != null)
                    {
                        // Same schema, add data to the current wrapper record
                        item.Deserialize(auxSetting);
                    }
                    else
                    {
                        // No wrapper for this cert type, create new wrapper record
                        CertSettingwrapper cert = new CertSettingwrapper(auxSetting.SchemaGuid);
                        cert.Deserialize(auxSetting);
                        list.Add(cert);
                    }
                }
            }
            finally
            {
                // Runs even if deserializing throws; the exception then reaches RunWorkerCompleted
                // as e.Error, which replaces this partial list with an empty one.
                this._SettingsWrapper = new BindingList<CertSettingwrapper>(list);
            }
        }

        public bool SaveSettings()
        {
            foreach (CertSettingwrapper cert in SettingsWrapper)
            {
                cert.Save();
            }

            return true;
        }

        public void CancelSettings()
        {
            foreach (CertSettingwrapper cert in SettingsWrapper)
            {
                cert.Cancel();
            }
            IsChanged = false;
        }

        /// <summary>
        /// Keeps the selected tab so it can be restored when the next card also shows the settings
        /// tab.
        /// </summary>
        int currentTabIndex = -1;
        private void OnSelectionChanged(CertificateCard card)
        {
            if (card != null && card.VerifiedTemplate != null)
            {
                this.currentTabIndex = this.tcCertSettings.SelectedIndex;
                // Returns null when no wrapper has this schema; CheckForMissingOrUpdatedSettings
                // then adds one.
                this.SelectedWrapper = _SettingsWrapper.ToList<CertSettingwrapper>().Find(s => s.SchemaGUID == card.VerifiedTemplate.SchemaGUID);
                this.SelectedCertDescription = card.VerifiedTemplate.Description;
                CheckForMissingOrUpdatedSettings(card);

                if (SelectedWrapper.CertificateReminderSetup == null) { SelectedWrapper.CertificateReminderSetup = new ReminderSetup(); }
                // Removing before adding keeps a single subscription when the same card is
                // selected again.
                SelectedWrapper.CertificateReminderSetup.PropertyChanged -= CertificateReminderSetup_PropertyChanged;
                SelectedWrapper.CertificateReminderSetup.PropertyChanged += CertificateReminderSetup_PropertyChanged;
                reminderSettingsControl.Init(SelectedWrapper.CertificateReminderSetup);

                if (SelectedWrapper != null)
                {
                    // The change callback is attached once per wrapper and then kept.
                    if (SelectedWrapper.OnDataChanged == null)
                    {
                        SelectedWrapper.OnDataChanged = new CertSettingwrapper.HasDataChangedHandler(OnSettingsChanged);
                    }
                    // In Device mode the settings tab is always shown and the tab index is left as
                    // it is.
                    if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
                    {
                        this.tiReminders2.Visibility = Visibility.Collapsed;
                        this.tiCertificateSettings.Visibility = Visibility.Visible;
                        return;
                    }

                    // A wrapper with no auxiliary settings hides the settings tab and switches to
                    // the tab at index 1.
                    if (SelectedWrapper.CertificateAuxSettings == null || SelectedWrapper.CertificateAuxSettings.Count < 1)
                    {
                        this.tiCertificateSettings.Visibility = Visibility.Collapsed;
                        this.tcCertSettings.SelectedIndex = 1;
                    }
                    else
                    {
                        this.tiCertificateSettings.Visibility = Visibility.Visible;
                        this.tcCertSettings.SelectedIndex = currentTabIndex;
                    }
                }
            }
        }

        private void CertificateReminderSetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsChanged = true;
            // Passes the change on to the wrapper's own handler as well as marking the page
            // changed.
            this.SelectedWrapper.S_PropertyChanged(sender, e);
        }

        private void CheckForMissingOrUpdatedSettings(CertificateCard card)
        {
            // Adds an empty wrapper for a schema with no stored records, so later saves and
            // cancels include it.
            if (SelectedWrapper == null)
            {
                CertSettingwrapper newWrapper = new CertSettingwrapper(card.VerifiedTemplate.SchemaGUID);
                _SettingsWrapper.Add(newWrapper);
                this.SelectedWrapper = newWrapper;
            }
        }

        private void OnSettingsChanged()
        {
            this.IsChanged = true;
        }

        private void BtnApplyToOtherTypes_Click(object sender, RoutedEventArgs e)
        {
        }

        public void ApplyToOtherTyppes()
        {
            SelectVerifiedTemplateWindow window = new SelectVerifiedTemplateWindow();
            var result = window.ShowDialog();
            // Proceeds only when the dialog returned true, at least one template was chosen and
            // the selected wrapper has a reminder setup.
            if (result == true && window.SelectedTemplates != null && window.SelectedTemplates.Count > 0 && this.SelectedWrapper.CertificateReminderSetup != null)
            {
                int totalSelected = window.SelectedTemplates.Count;
                foreach (TVerifiedTemplate template in window.SelectedTemplates)
                {
                    //Look for item with matching Schema Guid
                    var item = SettingsWrapper.FirstOrDefault(o => o.SchemaGUID == template.SchemaGUID);
                    if (item != null)
                    {
                        item.ApplyReminderSettings(this.SelectedWrapper.CertificateReminderSetup);
                    }
                }
                // Uses "certs" when more than one template was selected and "cert" otherwise.
                MessageBox.Show($"Reminder setting has been applied to {totalSelected} {(totalSelected > 1 ? "certs" : "cert")}", "Settings", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Disposes only the currently selected wrapper.
        /// </summary>
        public void Dispose()
        {
            if (SelectedWrapper != null)
            {
                SelectedWrapper.Dispose();
            }
        }
    }
}
