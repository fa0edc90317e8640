/*
 * Builds the settings window: a menu lists settings pages, the page shown is created on first
 * selection and kept for later visits, and closing the window saves or cancels every page that was
 * opened. A small wrapper class pairing a tag with a description and a sample output is also
 * defined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Views.Settings.Controls;
using Garrora.CertificateBuilder.Core.Application;
using NorvaRo;
using static Garrora.Settings.Certification;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Holds a tag, its description and an optional sample output as plain settable strings.
    /// </summary>
    public class CertPropertyDescriptionWrapper
    {
        string _Tag;
        string _Description;
        string _DummyOutput;

        public string Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public string DummyOutput
        {
            get
            {
                return _DummyOutput;
            }
            set
            {
                _DummyOutput = value;
            }
        }

        /// <summary>
        /// When no sample output is supplied it defaults to an empty string, not null.
        /// </summary>
        public CertPropertyDescriptionWrapper(string tag, string description, string dummyOutput = "")
        {
            _Tag = tag;
            _Description = description;
            _DummyOutput = dummyOutput;
        }
        /// <summary>
        /// Joins tag and description with " : ", so tag "A" with description "B" gives "A : B".
        /// </summary>
        public string ToString()
        {
            return Tag + " : " + Description;
        }
    }


    /// <summary>
    ///     Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings
    {
        private readonly Action<SettingsMenuItemModel> OnGarroraAction;
        public List<SettingsMenuItemModel> SettingsModels = new List<SettingsMenuItemModel>();

        public Settings()
        {
            InitializeComponent();
            // Read once here; it is used only to decide whether the Field Users page is offered.
            var status = ActivationModel.GetRegistrationStatus();



            // Shared by every menu item and the constructors. It first clears Selected on all
            // models so only one stays highlighted. On a page's first visit it creates the page
            // with Activator, which needs a public parameterless constructor and a type
            // implementing IDefaultSettings or the cast throws. It then calls LoadSettings once.
            // Later visits reuse the same instance, so unsaved edits survive switching between
            // pages.
            OnGarroraAction = (action) =>
            {
                foreach (var m in SettingsModels)
                {
                    m.Selected = false;
                }

                if (action.Loaded)
                {
                    pnlContent.Content = action.SettingsPage;
                }
                else
                {
                    action.SettingsPage = (IDefaultSettings)Activator.CreateInstance(action.SettingsPageType);
                    action.SettingsPage.LoadSettings();
                    pnlContent.Content = action.SettingsPage;
                    action.Loaded = true;
                }

                action.Selected = true;
            };

            // Any mode other than Office gets the Database page alone.
            if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office)
            {
                // Office mode always gets seven pages (General, System, Email, SMS, Database,
                // Certificate & Reminders, PDF & ZIP). Two more are conditional, so the menu holds
                // between seven and nine entries.
                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsGeneral),
                    Title = "General"
                });

                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsELLATRA),
                    Title = "System"
                });

                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsEmail),
                    Title = "Email"
                });

                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsSMS),
                    Title = "SMS"
                });

                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsBackup),
                    Title = "Database"
                });

                // Field Users is offered only when the registration status is anything but
                // NotRegistered and the tablet license string is non-empty.
                if (status != ApplicationCommon.eRegistrationStatus.NotRegistered && !string.IsNullOrEmpty(ELLATRA.TabletLicense))
                {
                    SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                    {
                        SettingsPageType = typeof(SettingsSync),
                        Title = "Field Users"
                    });
                }

                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsCertificate),
                    Title = "Certificate & Reminders"
                });
                // Group Privileges appears only when ShouldShowGroups returns true.
                if (ApplicationType.ShouldShowGroups())
                {
                    SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                    {
                        SettingsPageType = typeof(SettingsGroupPrivs),
                        Title = "Group Privileges"
                    });
                }
                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsSave),
                    Title = "PDF & ZIP"
                });

            }
            else
            {
                SettingsModels.Add(new SettingsMenuItemModel(OnGarroraAction)
                {
                    SettingsPageType = typeof(SettingsBackup),
                    Title = "Database"
                });
            }


            // Menu buttons are added in list order, so the order of the Add calls above is the
            // order users see.
            foreach (var item in SettingsModels)
            {
                var mii = new SettingsMenuItem(item);
                pnlMenu.Children.Add(mii);
            }

            // Opens the first page on start, which is General in Office mode or Database
            // otherwise.
            if (SettingsModels.Count > 0)
            {
                OnGarroraAction(SettingsModels[0]);
            }
        }

        /// <summary>
        /// The parameterless constructor runs first and already opens the first page. If a matching
        /// page type is found, that page replaces it. Otherwise the first page stays shown.
        /// </summary>
        public Settings(Type settingsPageType = null) : this()
        {
            if (settingsPageType != null)
            {
                var mod = SettingsModels.FirstOrDefault(o => o.SettingsPageType == settingsPageType);
                if (mod != null)
                {
                    OnGarroraAction(mod);
                }
            }
        }

        /// <summary>
        /// Only pages that were opened are saved. Pages never visited were never created, so their
        /// stored settings are left as they are.
        /// </summary>
        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var model in SettingsModels)
            {
                if (model.Loaded)
                    model.SettingsPage?.SaveSettings();
            }

            Close();
        }

        /// <summary>
        /// Mirrors the save path, calling CancelSettings on each opened page before the window
        /// closes.
        /// </summary>
        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var model in SettingsModels)
            {
                if (model.Loaded)
                    model.SettingsPage?.CancelSettings();
            }

            Close();
        }
    }
}
