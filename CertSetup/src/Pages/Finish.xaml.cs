using System.Windows.Controls;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// Shows each setup step with its result, and the log, whenever the model runs setup.
    /// </summary>
    public partial class Finish : Page
    {
        private readonly SetupWizardModel _model;

        public Finish(SetupWizardModel model)
        {
            _model = model;
            InitializeComponent();
            DataContext = model;
            model.UpdateLog = ShowLog;
        }

        private void ShowLog()
        {
            _model.BuildTextBlockContents(LogText.Inlines);
            TaskList.ItemsSource = null;
            TaskList.ItemsSource = _model._SetupLog;
        }
    }
}
