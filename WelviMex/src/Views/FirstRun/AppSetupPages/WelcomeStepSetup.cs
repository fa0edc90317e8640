using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// The first page of the application setup: says what the wizard will ask for.
    /// </summary>
    public class WelcomeStepSetup : UserControl
    {
        public WelcomeStepSetup()
        {
            Content = new TextBlock
            {
                Text = "Welcome. This setup asks for your company details, your Gas Safe registration and your product registration, and then downloads your certificates.",
                TextWrapping = TextWrapping.Wrap
            };
        }
    }
}
