using System.Windows.Controls;

namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// Asks whether the verified certificate templates are downloaded now; the answer is FirstRunModel.VerifiedTemplateSync.
    /// </summary>
    public partial class FirstVerifiedTemplateSyncQuestion : UserControl
    {
        public FirstVerifiedTemplateSyncQuestion()
        {
            InitializeComponent();
        }

        public void Init(FirstRunModel model)
        {
            DataContext = model;
        }
    }
}
