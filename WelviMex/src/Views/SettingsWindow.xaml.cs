/*
 * Hosts a tabbed settings window in which each tab's settings control is created only when that
 * tab is first selected. On that first selection the control loads its settings and is recorded in
 * controlsOpened, and every later save, cancel, unsaved-change check and disposal covers only the
 * recorded controls. OK saves them and Cancel reverts them. While the window closes, any control
 * still flagged as changed triggers a prompt to save, discard or stay open. The tablet tab is
 * shown only for a registered install that has a tablet licence.
 */
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Utilities.MessageBoxes;
using WelviMex.Views.Settings;
using DevExpress.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {

		/// <summary>
		/// Each field holds its tab's control after that tab is first selected and is reused on
		/// every later selection, so edits made before switching tabs are kept.
		/// </summary>
		private SettingsEmail emailSettings;
		private SettingsBackup backupSettings;
		private SettingsGeneral generalSettings;
        private SettingsCompanyLogos companyLogoSettings;
        private SettingsELLATRA ellatraSettings;
        private SettingsSync syncSettings;
        private SettingsSystem systemSettings;
        private SettingsSMS smsSettings;
        private SettingsUsers userSettings;
        private SettingsCertificate certsettings;
        private SettingsGeneralGas gasSettings;

        /// <summary>
        /// Lists the controls whose settings have been loaded, in the order their tabs were first
        /// selected; tabs never opened are left out of saving, cancelling, the closing check and
        /// disposal.
        /// </summary>
        public List<IDefaultSettings> controlsOpened = new List<IDefaultSettings>();
        
		public SettingsWindow()
        {
            InitializeComponent();
            // Both conditions must hold: for example, a registered install with an empty
            // TabletLicense still hides the tablet tab.
            if (ActivationModel.GetRegistrationStatus() != Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.NotRegistered
                && !string.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.TabletLicense))
            {
                tb_TabletSettings.Visibility = Visibility.Visible;
            }
            else
            {
                tb_TabletSettings.Visibility = Visibility.Collapsed;
            }            
        }

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Saving first resets IsChanged on every control whose save succeeded, so the closing
			// check only sees controls whose save failed.
			SaveSettings();
			this.Close();
		}

		private void SaveSettings()
		{
			foreach (UserControl control in controlsOpened)
			{
				IDefaultSettings control1 = control as IDefaultSettings;
				if (control1 != null)
			    {
			        // The flag is the inverse of the save result: a control whose SaveSettings
			        // returns false stays marked as changed, so closing prompts about it again.
			        control1.IsChanged = !control1.SaveSettings();
			    }
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			CancelSettings();
			this.Close();
		}
        
		private void CancelSettings()
		{
			foreach (UserControl control in controlsOpened)
			{
				IDefaultSettings control1 = control as IDefaultSettings;
				if (control1 != null)
				{
					// IsChanged is not reset here; whether reverting clears it is up to each
					// control.
					control1.CancelSettings();
				}
			}
		}
        
		private void TabItem_Selected(object sender, RoutedEventArgs e)
		{
			// The cast requires this handler to be attached only to TabItem elements; any other
			// sender throws InvalidCastException.
			LoadSelectedTab((TabItem)sender);
		}

        /// <summary>
        /// Collapses the tabs listed here, overriding the constructor's choice for the tablet tab,
        /// and selects the backup tab; the system, sync, logo, users and certificate tabs keep
        /// their current visibility.
        /// </summary>
        public void ShowOnlyBackupTab() {
            tb_TabletSettings.Visibility = Visibility.Collapsed;
            tc_GeneralSettings.Visibility = Visibility.Collapsed;
            tc_EmailSettings.Visibility = Visibility.Collapsed;
            tc_SMSSettings.Visibility = Visibility.Collapsed;
            tc_ELLATRASettings.Visibility = Visibility.Collapsed;
            tc_GasSettings.Visibility = Visibility.Collapsed;
            this.tabControl.SelectedItem = this.tc_BackUpSettings;
        }

		/// <summary>
		/// Does nothing for a null tab, for a Tag that is not a boxed eSettingsTab, or for a value
		/// with no case. Each case follows the same pattern: create the control once, register it,
		/// then set it as the tab's content, so selecting the tab again shows the same instance
		/// with its edits intact.
		/// </summary>
		private void LoadSelectedTab(TabItem tabItem)
        {
			if (tabItem != null)
			{
				object tag = tabItem.Tag;
				if (tag is eSettingsTab)
				{
					switch ((eSettingsTab)tag)
					{
						case eSettingsTab.General:
						{
							if (this.generalSettings == null)
							{
								this.generalSettings = new SettingsGeneral();
							}
							// Registering before the control is assigned as content means
							// LoadSettings has filled it before it is first displayed.
							AddControlToOpenedControls(generalSettings);
							tabItem.Content = this.generalSettings;
							break;
						}
						case eSettingsTab.Backup:
						{
							if (this.backupSettings == null)
							{
								this.backupSettings = new SettingsBackup();
							}
							AddControlToOpenedControls(backupSettings);
							tabItem.Content = this.backupSettings;
							break;
						}
						case eSettingsTab.Email:
						{
							if (this.emailSettings == null)
							{
								this.emailSettings = new SettingsEmail();
							}
							AddControlToOpenedControls(emailSettings);
							tabItem.Content = this.emailSettings;
							break;
						}
                        case eSettingsTab.SMS:
                            {
                                if (this.smsSettings == null)
                                {
                                    this.smsSettings = new SettingsSMS();
                                }
                                AddControlToOpenedControls(smsSettings);
                                tabItem.Content = this.smsSettings;
                                break;
                            }
                        case eSettingsTab.System:
                            {
                                if (this.systemSettings == null)
                                {
                                    this.systemSettings = new SettingsSystem();
                                }
                                AddControlToOpenedControls(systemSettings);
                                tabItem.Content = this.systemSettings;
                                break;
                            }
                        case eSettingsTab.Sync:
                            {
                                if (this.syncSettings == null)
                                {
                                    this.syncSettings = new SettingsSync();
                                }
                                AddControlToOpenedControls(syncSettings);
                                tabItem.Content = this.syncSettings;
                                break;
                            }
                        case eSettingsTab.ELLATRA:
                            {
                                if (this.ellatraSettings == null)
                                {
                                    this.ellatraSettings = new SettingsELLATRA();
                                }
                                AddControlToOpenedControls(ellatraSettings);
                                tabItem.Content = this.ellatraSettings;
                                break;
                            }
                        case eSettingsTab.Logo:
                            {
                                if (this.companyLogoSettings == null)
                                {
                                    this.companyLogoSettings = new SettingsCompanyLogos();
                                }
                                AddControlToOpenedControls(companyLogoSettings);
                                tabItem.Content = this.companyLogoSettings;
                                break;
                            }
                        case eSettingsTab.Users:
                            {
                                if (this.userSettings == null)
                                {
                                    this.userSettings = new SettingsUsers();
                                }
                                AddControlToOpenedControls(userSettings);
                                tabItem.Content = this.userSettings;
                                break;
                            }
                        case eSettingsTab.Cert:
                            {
                                if (this.certsettings == null)
                                {
                                    this.certsettings = new SettingsCertificate();
                                }
                                AddControlToOpenedControls(certsettings);
                                tabItem.Content = this.certsettings;
                                break;
                            }
                        case eSettingsTab.Gas_General:
                            {
                                if (this.gasSettings == null)
                                {
                                    this.gasSettings = new SettingsGeneralGas();
                                }
                                AddControlToOpenedControls(gasSettings);
                                tabItem.Content = this.gasSettings;
                                break;
                            }
                    }
				}
			}
		}
        
		private void AddControlToOpenedControls(IDefaultSettings Control)
		{
			// Because of this check, a control is loaded and added only on its first selection;
			// selecting the tab again neither reloads it nor adds a duplicate entry.
			if (!this.controlsOpened.Contains(Control))
			{
				Control.LoadSettings();
				this.controlsOpened.Add(Control);
			}
		}

		/// <summary>
		/// Yes saves and lets the window close even if a save fails, Cancel keeps the window open,
		/// and No reverts. Any other result leaves the settings untouched and the close goes ahead.
		/// </summary>
		private void GarroraCertificateWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool flag = false;
			// The loop stops at the first changed control, because one is enough to show the
			// prompt.
			foreach (IDefaultSettings controlsOpened in this.controlsOpened)
			{
				if (!controlsOpened.IsChanged)
				{
					continue;
				}
				flag = true;
				break;
			}
			if (flag)
			{
				MessageBoxResult messageBoxResult = MessageBoxUtils.UnsavedChangesWarning();
				if (messageBoxResult == MessageBoxResult.Yes)
				{
					this.SaveSettings();
				}
				else if (messageBoxResult == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
				}
				else if (messageBoxResult == MessageBoxResult.No)
				{
					this.CancelSettings();
				}
			}
			// Disposal is skipped when closing was cancelled, since the controls stay on screen;
			// controls that do not implement IDisposable are left alone.
			if (!e.Cancel)
			{
				foreach (UserControl openedControl
					in this.controlsOpened)
				{
					IDisposable userControl1 = openedControl as IDisposable;
					if (userControl1 == null)
					{
						continue;
					}
					userControl1.Dispose();
				}
			}
		}
	}
}
