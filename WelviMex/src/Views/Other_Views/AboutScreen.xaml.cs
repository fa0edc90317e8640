/*
 * Builds the About screen. The model raises OnAboutLoaded when its load finishes, and the handler
 * then hides the prInfo element on the UI thread. The constructor picks which logos appear from
 * the application's minor flavour. For the Electrical flavour it also lists each installed
 * certificate pack as a visual control under a heading. Clicking the info text copies the model's
 * registry text to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelviMex.Controls_and_Objects.Models;
using Garrora;
using Core;
using NorvaRo.GeneralControls;

namespace WelviMex.Views.Other_Views
{
    /// <summary>
    /// Interaction logic for AboutScreen.xaml
    /// </summary>
    public partial class AboutScreen
    {
        private AboutScreenModel Model { get; set; }

        public AboutScreen()
        {
            Model = new AboutScreenModel();
            Model.OnAboutLoaded += Model_OnAboutLoaded;
            InitializeComponent();
            DataContext = Model;

            // Each image shows only for its own flavour. A flavour that is neither ELLATRA nor
            // Electrical collapses all four.
            imgELLATRACert.Visibility = App.ApplicationContainer.ApplicationMinorFlavour == eMinorFlavour.ELLATRA ? Visibility.Visible : Visibility.Collapsed;
            imgELLATRAGarroraLogo.Visibility = App.ApplicationContainer.ApplicationMinorFlavour == eMinorFlavour.ELLATRA ? Visibility.Visible : Visibility.Collapsed;
            imgELLATRALogo.Visibility = App.ApplicationContainer.ApplicationMinorFlavour == eMinorFlavour.ELLATRA ? Visibility.Visible : Visibility.Collapsed;
            imgGarroRaLogo.Visibility = App.ApplicationContainer.ApplicationMinorFlavour == eMinorFlavour.Electrical ? Visibility.Visible : Visibility.Collapsed;

            if (App.ApplicationContainer.ApplicationMinorFlavour == eMinorFlavour.Electrical)
            {
                pnlPacks.Children.Add
                 (new TextBlock { Text = "Installed certificate packs" });
                // GetList is called with false, and each pack it returns becomes one control drawn
                // in black, placed after the heading added just above.
                foreach (var pack in Garrora.Data.TVerifiedTemplatePack.GetList(false))
                {
                    pnlPacks.Children.Add
                    (new CertificatePackVisualControl(pack, Colors.Black));
                }
            }
        }

        private void Model_OnAboutLoaded(bool complete)
        {
            // Only a true flag hides the progress element; false leaves it showing. The change
            // goes through the application dispatcher because prInfo belongs to the UI thread.
            if (complete)
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    prInfo.Visibility = Visibility.Collapsed;
                }));
        }


        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Copies ReegistryInfo as it stands at the moment of the click, then confirms with a
            // message box.
            System.Windows.Clipboard.SetText(Model.ReegistryInfo);
            System.Windows.MessageBox.Show("Information copied to clipboard.");
        }



    }
}
