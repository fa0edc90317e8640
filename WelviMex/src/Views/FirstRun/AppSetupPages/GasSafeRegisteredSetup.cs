using System.Windows.Controls;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// The Gas Safe page of the application setup: whether the company is Gas Safe registered,
    /// kept in the common certification setting.
    /// </summary>
    public class GasSafeRegisteredSetup : UserControl
    {
        private readonly CheckBox chkRegistered = new CheckBox { Content = "We are Gas Safe registered" };

        public GasSafeRegisteredSetup()
        {
            chkRegistered.Click += (s, e) => Garrora.Settings.Certification.Common.IsGasSafeRegistered = chkRegistered.IsChecked == true;
            Content = chkRegistered;
        }

        public void Init()
        {
            chkRegistered.IsChecked = Garrora.Settings.Certification.Common.IsGasSafeRegistered;
        }
    }
}
