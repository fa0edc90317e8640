/*
 * Code-behind for a window that builds its XAML-defined content when constructed and closes itself
 * when the cancel button's click handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using NorvaRo.Controls;

namespace NorvaRo.BuildCertificate
{
    /// <summary>
    /// Interaction logic for PopOutWindow.xaml
    /// </summary>
    public partial class PopOutWindow : Window
    {
        public PopOutWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
