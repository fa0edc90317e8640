/*
 * Lists licences in a list box bound to a BindingList built from the caller's list, and lets each
 * one be deleted from its row's button. Deleting removes the licence from the list. Once none are
 * left, or when the other button is clicked, control passes on to Loader.DoRunningLocation.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// Interaction logic for LicenceClean.xaml
    /// </summary>
    public partial class LicenceClean : Page
    {
        BindingList<TLicence> _MachineLicences;
        CertificatetionSoftwareLoader Loader;
        public LicenceClean()
        {
        }
        public LicenceClean(List<TLicence> list, CertificatetionSoftwareLoader Loader)
        {
            this.Loader = Loader;
            // Filled before InitializeComponent, since OnInitialized binds the list box to it
            // during that call.
            _MachineLicences = new BindingList<TLicence>(list);
            InitializeComponent();

        }

        protected override void OnInitialized(EventArgs e)
        {
            listBox.ItemsSource = _MachineLicences;
            base.OnInitialized(e);
        }

        private void DisableControls()
        {
            listBox.IsEnabled = false;
           
        }


        /// <summary>
        /// The row button's DataContext is its TLicence. With three licences, the third delete
        /// empties the list and moves startup on.
        /// </summary>
        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            var s = sender as Garrora.ControlLibrary.Buttons.SecondaryButton;
            if (s != null)
            {
                var Licence = s.DataContext as TLicence;
                if (Licence != null)
                {
                    ((TBase)Licence).Delete();
                    _MachineLicences.Remove(Licence);
                    if (_MachineLicences.Count == 0)

                        Loader.DoRunningLocation();

                }
            }
        }

        private void GarroraDefaultButton_Click_1(object sender, RoutedEventArgs e)
        {
            Loader.DoRunningLocation();
        }
    }
}
