/*
 * Runs the first-run wizard as a list of pages. It shows a question page for template sync
 * followed by its sync page and, in Device mode, the same pair for device sync. Next skips a sync
 * page when its model flag (VerifiedTemplateSync or DeviceSync) is false. Previous never lands on
 * a sync page but steps back past it to its question. Showing a sync page disables both buttons
 * and starts the sync, and the page's completion event turns them back on. Moving past the last
 * page sets DialogResult to true.
 */
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Window;
using WelviMex.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Garrora.CertificateBuilder.Core.Application;


namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// Interaction logic for FirstRunWizard.xaml
    /// </summary>
    public partial class FirstRunWizard : GarroraBaseWindow
    {
        public FirstRunModel Model { get; set; }

        /// <summary>
        /// Position in WizardPages of the page on show; btnNext_Click can push it one past the end
        /// just before it closes the dialog.
        /// </summary>
        public int PageIndex = 0;
        public List<UserControl> WizardPages;

        public FirstRunWizard() : base()
        {
            InitializeComponent();
            // In the designer no model or pages are built.
            if (!App.IsDesignMode)
            {
                Model = new FirstRunModel();
                WizardPages = new List<UserControl>();
                Setuppages();
                this.DataContext = Model;


                Garrora.Settings.Certification.Common.FirstTimeSyncRun = true;
            }
        }

        private void ASyncProcessEnded(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the button updates on the window's own thread, whichever
            // thread raised the completion event.
            Dispatcher.Invoke((System.Action)(() => {
                btnNext.IsEnabled = true;
                btnPrevious.IsEnabled = true;
            }));
        }

        private void Setuppages()
        {
            //Check if sync is needed
            FirstVerifiedTemplateSyncQuestion fsq = new FirstVerifiedTemplateSyncQuestion();

            fsq.Init(Model);
            WizardPages.Add(fsq);

            FirstVerifiedTemplateSync fts = new FirstVerifiedTemplateSync();
            fts.ASyncActionComplete += ASyncProcessEnded;          

            WizardPages.Add(fts);

            // The device sync pages are added only in Device mode; otherwise the wizard ends
            // after the template pages.
            if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device)
            {
                FirstDeviceSyncQuestion fdsq = new FirstDeviceSyncQuestion();
                fdsq.Init(Model);
                WizardPages.Add(fdsq);

                FirstDeviceSync fds = new FirstDeviceSync();
                fds.ASyncActionComplete += ASyncProcessEnded;
                WizardPages.Add(fds);
            }
                        

            SetPageContent();
        }


        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 0)
            {
                PageIndex--;

                // Example: going back from the device question (2) lands on the template sync page
                // (1), so a second decrement shows its question (0). Landing on a sync page would
                // restart its sync.
                if (WizardPages[PageIndex] is FirstVerifiedTemplateSync)
                {
                    PageIndex--;
                }
                else
                {
                    if (WizardPages[PageIndex] is FirstDeviceSync)
                    {
                        PageIndex--;
                    }
                }


                SetPageContent();
            }
            SetNextText();
        }

        private void SetNextText()
        {
            if (PageIndex == WizardPages.Count - 1)
            {
                btnNext.Content = "Finish";
            }
            else
            {
                btnNext.Content = "Next";
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (PageIndex == WizardPages.Count - 1)
            {
                DialogResult = true;              
            }
            else
            {
                PageIndex++;

                if (WizardPages[PageIndex] is FirstVerifiedTemplateSync)
                {
                    if (Model.VerifiedTemplateSync==false)
                    {
                        PageIndex++;
                    }
                }
                else
                {
                    if (WizardPages[PageIndex] is FirstDeviceSync)
                    {
                        if (Model.DeviceSync == false)
                        {
                            PageIndex++;
                        }
                    }
                }

                // When the last page is a skipped sync page, the index runs past the end. Example:
                // outside Device mode there are two pages; with VerifiedTemplateSync false, Next
                // from 0 moves to 1, skips to 2, and the dialog closes.
                if (PageIndex >= WizardPages.Count)
                {
                    DialogResult = true;
                }
                else
                {
                    SetPageContent();
                }
            }
            SetNextText();
        }



        private void SetPageContent()
        {
            // Hidden rather than Collapsed keeps the button's space in the layout.
            if(PageIndex > 0)
            {
                btnPrevious.Visibility = Visibility.Visible;
            }
            else
            {
                btnPrevious.Visibility = Visibility.Hidden;
            }

            // Only the current page sits in the frame, and returning to a page reuses the same
            // instance from WizardPages.
            WizardPageFrame.Children.Clear();
            WizardPageFrame.Children.Add(WizardPages[PageIndex]);

            // The buttons stay disabled until the page raises ASyncActionComplete, which
            // Setuppages wired to ASyncProcessEnded.
            if (WizardPages[PageIndex] is FirstVerifiedTemplateSync)
            {
                btnNext.IsEnabled = false;
                btnPrevious.IsEnabled = false;
                ((FirstVerifiedTemplateSync)WizardPages[PageIndex]).StartSync();
            }

            if (WizardPages[PageIndex] is FirstDeviceSync)
            {
                btnNext.IsEnabled = false;
                btnPrevious.IsEnabled = false;
                ((FirstDeviceSync)WizardPages[PageIndex]).StartSync();
            }

        }

    }
}
