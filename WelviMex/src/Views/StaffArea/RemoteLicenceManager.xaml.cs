/*
 * Lets the user pick which synced contacts receive one of a limited number of remote licences. The
 * contacts and the licence count go into a LicenceModel that the window binds to. Buttons clear
 * every selection, cancel the dialog, or open an external pricing page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Garrora.Data;
using Core;
using Microsoft.VisualBasic;

namespace WelviMex.Views.StaffArea
{
    /// <summary>
    /// Interaction logic for RemoteLicenceManager.xaml
    /// </summary>
    public partial class RemoteLicenceManager
    {
        public LicenceModel Model { get; set; }

        public RemoteLicenceManager(List<TContact> syncContacts, int availibleLicences)
        {
            InitializeComponent();
            // List.Sort works in place, so the caller's list is reordered alphabetically by
            // FullName as well.
            syncContacts.Sort((a, b) => a.FullName.CompareTo(b.FullName));

            Model = new LicenceModel(syncContacts, availibleLicences);
            DataContext = Model;
        }

        private void BtnDeselect_Click(object sender, RoutedEventArgs e)
        {
            // Clears the Sync flag on every licence entry in the model, freeing all allocations
            // before the user reselects.
            foreach (var licence in Model.EngineerLicences)
            {
                licence.Sync = false;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnPurchase_Click(object sender, RoutedEventArgs e)
        {
            // Opens an external pricing web page and leaves the dialog open.
            cUtils.ShellFile("https://www.vendor.example/pages/cert-software-pricing-breakdown");
        }
    }
}
