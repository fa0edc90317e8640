using System.Windows.Controls;

namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// Asks whether the device is synced with the office now; the answer is FirstRunModel.DeviceSync.
    /// </summary>
    public partial class FirstDeviceSyncQuestion : UserControl
    {
        public FirstDeviceSyncQuestion()
        {
            InitializeComponent();
        }

        public void Init(FirstRunModel model)
        {
            DataContext = model;
        }
    }
}
