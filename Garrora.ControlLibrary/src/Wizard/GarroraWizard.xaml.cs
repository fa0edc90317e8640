/*
 * Steps through a fixed list of pages, keeping the shown page in CurrentPage and its position in
 * currentIndex; only ShowPage sets these, and it always sets both together. Before moving on, Next
 * runs the page's LeavePageAction and stays put if the page then reports IsComplete as false. Back
 * and Next stop at the ends of the list rather than wrapping round. Finish, Cancel and Close only
 * raise events, and leave the closing to the host.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Garrora.ControlLibrary.Wizard
{
    /// <summary>
    /// Shows its pages one at a time, in the order given, with Back, Next, Finish, Cancel and
    /// Close buttons that each page shows and enables as it needs. The hosting window closes on
    /// the Finished, Closed and Cancelled events.
    /// </summary>
    public partial class GarroraWizard : UserControl
    {
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(GarroraWizardPage), typeof(GarroraWizard), new PropertyMetadata(null));

        private readonly List<GarroraWizardPage> pages;
        private int currentIndex;

        public event EventHandler WizardCancelled;
        public event EventHandler WizardClosed;
        public event EventHandler WizardFinished;

        public GarroraWizard(List<GarroraWizardPage> pages)
        {
            InitializeComponent();
            this.pages = pages;

            // With an empty list no page is shown and CurrentPage stays null.
            if (pages.Count > 0)
            {
                ShowPage(0);
            }
        }

        public GarroraWizardPage CurrentPage
        {
            get { return (GarroraWizardPage)GetValue(CurrentPageProperty); }
            private set { SetValue(CurrentPageProperty, value); }
        }

        private void ShowPage(int index)
        {
            currentIndex = index;
            CurrentPage = pages[index];
            // Activate clears IsComplete each time a page is shown, and passing index > 0 keeps
            // Back off the first page: showing index 0 turns CanBack off.
            CurrentPage.Activate(index > 0);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (currentIndex > 0)
            {
                ShowPage(currentIndex - 1);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            GarroraWizardPage page = CurrentPage;
            if (page.LeavePageAction != null)
            {
                page.LeavePageAction();
                if (!page.IsComplete)
                {
                    return;
                }
            }

            // On the last page, Next still runs LeavePageAction but shows no further page.
            if (currentIndex < pages.Count - 1)
            {
                ShowPage(currentIndex + 1);
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            WizardFinished?.Invoke(this, EventArgs.Empty);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage.WizardPageCancelAction?.Invoke();
            WizardCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            WizardClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
