/*
 * Code-behind for a user control that only loads its XAML-defined content through
 * InitializeComponent.
 */
using WelviMex.Controls_and_Objects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WelviMex.Views.Notifications
{
    /// <summary>
    /// Interaction logic for NotificationItemPanel.xaml
    /// </summary>
    public partial class NotificationItemPanel : UserControl
    {

        public NotificationItemPanel()
        {
            InitializeComponent();
        }
    }
}
