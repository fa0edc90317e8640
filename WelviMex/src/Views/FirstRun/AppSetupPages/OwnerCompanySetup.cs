using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// The owner company page of the application setup: the company name is typed into the
    /// step's CompanyDetails, which the step saves.
    /// </summary>
    public class OwnerCompanySetup : UserControl
    {
        private readonly TextBox tbCompanyName = new TextBox { Margin = new Thickness(0, 4, 0, 0) };

        public OwnerCompanySetup()
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Company name" });
            panel.Children.Add(tbCompanyName);
            Content = panel;
        }

        public void Init(OwnerCompanysetupStep step)
        {
            DataContext = step.CompanyDetails;
            tbCompanyName.SetBinding(TextBox.TextProperty, new Binding("CompanyName") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }
    }
}
