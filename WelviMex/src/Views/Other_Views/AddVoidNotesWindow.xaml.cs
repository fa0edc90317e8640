/*
 * A modal dialog that collects free-text notes in Notes and closes with DialogResult true on OK or
 * false on Skip, so a ShowDialog caller can tell whether the notes were confirmed.
 */
#region

using Garrora.ControlLibrary.Window;

#endregion

namespace WelviMex.Views.Other_Views
{
    public partial class AddVoidNotesWindow : GarroraBaseWindow
    {

        public AddVoidNotesWindow()
        {
            // DataContext is set before InitializeComponent so that bindings in the markup resolve
            // against this window's own properties, such as Notes.
            DataContext = this;

            InitializeComponent();
        }


        public string Notes { get; set; }

        private void OkBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void SkipBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
