/*
 * Runs a model's background task as soon as the window is created and shows its progress. Progress
 * messages and the completion event come from the model and are applied on the UI thread through
 * the dispatcher at background priority. On completion the spinner is hidden and the Open and
 * Close buttons appear. Open runs the task's post-complete action.
 */
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Utilities.ProgressBar;
using System.ComponentModel;
using System.Windows;


namespace WelviMex.Views.Other_Views
{
    /// <summary>
    /// Interaction logic for ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow
    {
              
        private ProgressBarModel Model { get; set; }

        public ProgressBarWindow(ProgressBarModel model)
        {
            Model = model;
            // Both handlers are attached before DoWork starts the worker, so events raised early
            // in the run still reach them.
            Model.OnTaskComplete += Model_OnTaskComplete;
            Model.ProgressTask.OnProgressChanged += ProgressTask_OnProgressChanged;
            DataContext = Model;
            InitializeComponent();

            DoWork();
        }

        private void ProgressTask_OnProgressChanged(object sender, string message, string title)
        {
            // Dispatcher.Invoke blocks the reporting thread until the UI thread has applied the
            // status and title.
            this.Dispatcher.Invoke(() =>
            {
                Model.CurrentStatus = message;
                Model.Title = title;
            }, System.Windows.Threading.DispatcherPriority.Background
            );
        }

        private void Model_OnTaskComplete(object sender, ProgressCompleteeventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                Model.CurrentStatus = "";
                // The completion title is fixed to PDF generation, whatever task the model ran.
                Model.Title = "PDF Generation Complete";
                btnOpen.Visibility = Visibility.Visible;
                btnClose.Visibility = Visibility.Visible;
                pbSpin.Visibility = Visibility.Collapsed;
                
            }, System.Windows.Threading.DispatcherPriority.Background
            );
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Starts the worker again, then attaches a completion handler whose body is empty.
            DoWork();
            Model.bkWorker.RunWorkerCompleted += BkWorker_RunWorkerCompleted;
        }

        private void BkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
          
        }

        private void DoWork()
        {
            Model.RunBackgroundWorker();
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The window only forwards the click; the model's task decides what the post-complete
            // action does.
            Model.ProgressTask.PostCompleteAction(); 
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
