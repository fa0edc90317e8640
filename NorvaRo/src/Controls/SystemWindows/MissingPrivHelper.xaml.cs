/*
 * Shows a dialog, bound to a MissingPrivModel, for a privilege the current user lacks. The two
 * footer buttons simply close it with false or true. The grant button, when the model allows it,
 * reloads and locks the active user, sets Grant on the container for the missing privilege, saves,
 * clears the context user's cache and closes with true. A failed lock or any exception shows a
 * message and closes with false, and the hyperlink opens the model's help URL.
 */
using Garrora.Data;
using NorvaRo.Models;
using Core;
using System;
using System.Windows;

namespace NorvaRo.Controls.SystemWindows
{
    /// <summary>
    /// Interaction logic for MissingPrivHelper.xaml
    /// </summary>
    public partial class MissingPrivHelper : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        private MissingPrivModel Model { get; set; }

        public MissingPrivHelper(MissingPrivModel model)
        {
            InitializeComponent();

            Model = model;
            // The model becomes the binding source only after InitializeComponent has built the
            // XAML elements.
            DataContext = Model;
        }

        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnGrant_Click(object sender, RoutedEventArgs e)
        {
            // When CanGrant is false the click does nothing and the dialog stays open.
            if (Model.CanGrant)
            {
                try
                {
                    // Reload the active user so the privilege list is current before it is
                    // locked and changed.
                    var user = new TUser(Garrora.TContext.Current.UserInfo.UserID, TBase.eReadOptions.Active);
                    if (user.Lock(false))
                    {
                        var item = user.PrivContainers.Find(o => o.Privilege.Enum == Model.MissingPriv);
                        // If no container matches the missing privilege, nothing is saved and the
                        // dialog stays open.
                        if(item != null)
                        {
                            item.Grant = true;
                            user.Update();
                            // The cache is cleared only after Update, so the context's user is not
                            // kept with data read before the grant.
                            Garrora.TContext.Current.UserInfo.User.ClearCache();
                            this.DialogResult = true;
                        }
                    } 
                    else
                    {
                        System.Windows.MessageBox.Show("Could not get a lock on the current user. The privilege was not set.", "Grant Privilege", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.DialogResult = false;
                    }
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show($"An error occured trying to grant the privilege.\r\n\r\n{ex.Message}", "Grant Privilege", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.DialogResult = false;
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty help URL makes the link do nothing.
            if(!string.IsNullOrEmpty(Model.HelpURL))
            {
                cUtils.ShellFile(Model.HelpURL);              
            }
        }
    }
}
