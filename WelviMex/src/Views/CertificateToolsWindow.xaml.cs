/*
 * A tabbed settings window that creates each tool's settings view only when its tab is first
 * shown. It caches that view in ActiveModels, keyed by the view's type. OK saves every cached view
 * and closes only if all saves succeed. Cancel reverts them and closes. Any close, including a
 * close from either button, first checks the cached views for unsaved changes and asks the user
 * what to do.
 */
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Controls_and_Objects.Models.CertificateTools;
using WelviMex.Utilities.MessageBoxes;
using WelviMex.Views.CertificateTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for CertificateToolsWindow.xaml
    /// </summary>
    public partial class CertificateToolsWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments. If nothing has subscribed, no event is raised.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CertificateToolsWindow()
        {
            // The DataContext is set before InitializeComponent so that bindings in the XAML
            // resolve against this window as soon as they are created.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Runs the default constructor first, so TabSettings exists. Then it selects the first tab
        /// whose Tag equals startUpPage. If no tab matches, the XAML's default selection stays.
        /// Each tab's Tag must hold an eCertificateToolPages value, because the unboxing cast
        /// throws otherwise.
        /// </summary>
        public CertificateToolsWindow(eCertificateToolPages startUpPage) : this()
        {
            foreach (TabItem tb in TabSettings.Items)
            {
                if ((eCertificateToolPages)tb.Tag == startUpPage)
                {
                    tb.IsSelected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Holds only the views opened during this window's lifetime. Save, cancel and the close
        /// check touch only these, so a tab never opened is neither saved nor reverted.
        /// </summary>
        public Dictionary<Type, IDefaultSettings> ActiveModels { get; set; } = new Dictionary<Type, IDefaultSettings>();

        private void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            var item = sender as TabItem;
            if (item != null)
            {
                LoadTab(item);
            }
        }

        private void LoadTab(TabItem tab)
        {
            if (tab != null)
            {
                // Each case builds its view once, loads its settings and caches it. Later
                // selections reuse that cached instance, so unsaved edits survive switching tabs.
                // A Tag matching no case leaves the tab's content unchanged.
                switch ((eCertificateToolPages)tab.Tag)
                {
                    case eCertificateToolPages.TypeOfWiring:
                        if (!ActiveModels.ContainsKey(typeof(TypesOfWiringView)))
                        {
                            ActiveModels[typeof(TypesOfWiringView)] = new TypesOfWiringView();
                            ActiveModels[typeof(TypesOfWiringView)].LoadSettings();
                        }
                        tab.Content = ActiveModels[typeof(TypesOfWiringView)];
                        return;
                    case eCertificateToolPages.ReferenceMethods:
                        if (!ActiveModels.ContainsKey(typeof(ReferenceMethodsView)))
                        {
                            ActiveModels[typeof(ReferenceMethodsView)] = new ReferenceMethodsView();
                            ActiveModels[typeof(ReferenceMethodsView)].LoadSettings();
                        }
                        tab.Content = ActiveModels[typeof(ReferenceMethodsView)];
                        return;
                    case eCertificateToolPages.TestInstruments:
                        // The test instruments view is the only one given a reference back to this
                        // window. That reference is set after LoadSettings, and only when the view
                        // is first created.
                        if (!ActiveModels.ContainsKey(typeof(TestInstrumentsView)))
                        {
                            ActiveModels[typeof(TestInstrumentsView)] = new TestInstrumentsView();
                            ActiveModels[typeof(TestInstrumentsView)].LoadSettings();
                            ((TestInstrumentsView)ActiveModels[typeof(TestInstrumentsView)]).parentWindow = this;
                        }
                        tab.Content = ActiveModels[typeof(TestInstrumentsView)];
                        return;
                    case eCertificateToolPages.ProtectiveDevices:
                        if (!ActiveModels.ContainsKey(typeof(OvercurrentProtectiveDevicesView)))
                        {
                            ActiveModels[typeof(OvercurrentProtectiveDevicesView)] = new OvercurrentProtectiveDevicesView();
                            ActiveModels[typeof(OvercurrentProtectiveDevicesView)].LoadSettings();
                        }
                        tab.Content = ActiveModels[typeof(OvercurrentProtectiveDevicesView)];
                        return;
                    case eCertificateToolPages.Observations:
                        if (!ActiveModels.ContainsKey(typeof(ObservationsView)))
                        {
                            ActiveModels[typeof(ObservationsView)] = new ObservationsView();
                            ActiveModels[typeof(ObservationsView)].LoadSettings();
                        }
                        tab.Content = ActiveModels[typeof(ObservationsView)];
                        return;
                }
            }
        }

        private void btn_Okay_Click(object sender, RoutedEventArgs e)
        {
            // If any save fails, the window stays open so the user can correct the problem.
            if (SaveSettings())
            {
                Close();
            }
        }

        private bool SaveSettings()
        {
            bool returnResult = false;
            // Both flags are needed because returnResult only keeps the last model's result.
            // Example: with three models where the second fails, returnResult ends true but
            // anyFailed is true, so the method returns false.
            bool anyFailed = false;
            if (ActiveModels != null)
            {
                foreach (var model in ActiveModels.Values)
                {
                    // Every model is saved, even after an earlier one fails. Only the models that
                    // saved successfully have IsChanged cleared.
                    returnResult = model.SaveSettings();
                    if (returnResult)
                    {
                        model.IsChanged = false;
                    }
                    else
                    {
                        anyFailed = true;
                    }
                }
            }
            // If no tab was ever opened, returnResult stays false, so the method returns false and
            // OK does not close the window.
            return returnResult && !anyFailed;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Reverting first also clears IsChanged on every model, so the Closing handler finds
            // no changes and does not prompt.
            CancelSettings();
            Close();
        }

        private void CancelSettings()
        {
            if (ActiveModels != null)
            {
                foreach (var model in ActiveModels.Values)
                {
                    model.CancelSettings();
                    model.IsChanged = false;
                }
            }
        }

        /// <summary>
        /// Runs on every close, whether from OK, Cancel or the title bar. Cancel in the prompt
        /// keeps the window open. Yes saves and keeps the window open if any save fails. No reverts
        /// every cached view. Any other result lets the close go ahead without further action.
        /// </summary>
        private void GarroraCertificateWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool haschanges = false;
            if (ActiveModels != null)
            {
                foreach (var model in ActiveModels.Values)
                {
                    if (model.IsChanged)
                    {
                        haschanges = true;
                        break;
                    }
                }
            }

            if (haschanges)
            {
                MessageBoxResult mbResult = MessageBoxUtils.UnsavedChangesWarning();

                switch (mbResult)
                {
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        return;
                    case MessageBoxResult.Yes:
                        if (!SaveSettings())
                        {
                            e.Cancel = true;
                            return;
                        }
                        break;
                    case MessageBoxResult.No:
                        CancelSettings();
                        break;
                }
            }
        }
    }
}
