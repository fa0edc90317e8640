/*
 * Builds a new list of certificate-list context menu items, gated by user privileges, where each
 * item holds a lambda that calls a CertificateListActions method. The lambdas ask the actions
 * object for the selection through GetCertData or GetCertData_List only when clicked, so they act
 * on whatever is selected at click time rather than when the menu was built. Every click goes
 * through Item_Click, which runs the clicked item's stored action. Top-level items are wired in
 * the final loop and submenu items as they are created. The parent items "Send To..", "Email as"
 * and "Save as" have no action and only hold children.
 */
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data_Classes.X.Interfaces;
using static Garrora.TConst;
using WelviMex.Controls;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Models;
using WelviMex.Utilities.ProgressBar;
using WelviMex.Views.Other_Views;
using WelviMex.Views.Other_Views.Email;
using NorvaRo.Controls.SystemWindows.Certificates;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Builds the context menu entries that match the user's privileges and binds each one to a
    /// CertificateListActions call.
    /// </summary>
    public class CertificateListMenuBuilder
    {
        
        /// <summary>
        /// The ref list is replaced with a new one, so items the caller passed in are discarded.
        /// </summary>
        public void BuildMenus(ref List<MenuItem> menuItems, CertificateListActions certificateActions)
        {
            menuItems = new List<MenuItem>();

            

            CertificateListMenuItem marksVoidItem;

            if (App.ApplicationContainer.HasPriv(ePriv.CanCreateCertificateTemplates))
            {
                // Create Template takes one certificate, read through GetCertData, and passes it
                // straight to CreateTemplate, which checks the same privilege again before opening
                // its dialog.
                var createTemplateItem = new CertificateListMenuItem("Create Template", eMenuItemType.CreateTemplate,  eCertListMode.Local | eCertListMode.SearchResults | eCertListMode.SentTo, () => { certificateActions.CreateTemplate(certificateActions.GetCertData.Invoke()); }, supportMultipleCerts: false);
                menuItems.Add(createTemplateItem);
            }

            // These mode sets are passed to each item as its mode flags.
            var blockGetCertListActions = eCertListMode.Local | eCertListMode.SearchResults;
            var blockGetCertDataAction = eCertListMode.Server | eCertListMode.Template | eCertListMode.SentTo;



            // Void and unvoid check the current user's HasPrivilege, while the template and output
            // items use App.ApplicationContainer.HasPriv.
            if (Garrora.TContext.Current.UserInfo.User.HasPrivilege(ePriv.CanVoidCertificates))
            {
              // The whole selection is passed on, so voiding more than one certificate hits
              // MarkAsVoid's confirmation prompt.
              marksVoidItem = new CertificateListMenuItem("Mark as Void", eMenuItemType.MarkAsVoid, blockGetCertListActions, () => { certificateActions.MarkAsVoid(certificateActions.GetCertData_List.Invoke()); }, supportMultipleCerts: true);
                menuItems.Add(marksVoidItem);
            }

            if (Garrora.TContext.Current.UserInfo.User.HasPrivilege(ePriv.CanUnvoidCertificates))
            {
                var markUnvoidItem = new CertificateListMenuItem("Unvoid Cert", eMenuItemType.UnmarkAsVoid, blockGetCertListActions, () => { certificateActions.UnMarkAsVoid(certificateActions.GetCertData_List.Invoke()); }, supportMultipleCerts: true);
                menuItems.Add(markUnvoidItem);
            }

            //Create Reminder 

            var remindersItem = new CertificateListMenuItem("Create Reminder", eMenuItemType.CreateReminder, blockGetCertListActions, () => { certificateActions.CreateReminder(certificateActions.GetCertData.Invoke()); }, supportMultipleCerts: false);
            // Create Reminder has no privilege check, so it is added for every user.
            menuItems.Add(remindersItem);

            //Send To
            var sendToEngineerItem = new CertificateListMenuItem("Send To..", eMenuItemType.SendToEngineer, blockGetCertListActions, null, supportMultipleCerts: App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office);
            // The empty child makes the item show a submenu arrow; the contact entries themselves
            // come from GenerateSendMutipleToMenuItem.
            sendToEngineerItem.Items.Add(new MenuItem() {  });
            var contacts = App.ApplicationContainer.SyncronisationService.GetSyncableContacts();


            // Send To is always added, whatever contacts exist. It accepts several certificates
            // only in Office application mode, and it runs nothing itself.
            menuItems.Add(sendToEngineerItem);

            // Email, save and print items all sit behind the output privilege; PrintCertificate
            // checks that privilege again when it runs.
            if (App.ApplicationContainer.HasPriv(ePriv.CanOutputCertificates))
            {
                //Email As
                var emailAsItemParent = new CertificateListMenuItem("Email as", eMenuItemType.Email, blockGetCertListActions, null, supportMultipleCerts: true);
                // The PDF and Zip children differ only in the compressed flag given to
                // GenerateEmail: false here, true for the zip item.
                var pdfItem = new CertificateListMenuItem("PDF", eMenuItemType.Email, blockGetCertListActions, () => { certificateActions.GenerateEmail(certificateActions.GetCertData_List.Invoke(), false); }, supportMultipleCerts: true);
                emailAsItemParent.Items.Add(pdfItem);
                // Submenu items get Item_Click here because the final loop only walks the
                // top-level items.
                pdfItem.Click += this.Item_Click;
                var zipItem = new CertificateListMenuItem("Zip", eMenuItemType.Email, blockGetCertListActions, () => { certificateActions.GenerateEmail(certificateActions.GetCertData_List.Invoke(), true); }, supportMultipleCerts: true);
                zipItem.Click += this.Item_Click;
                emailAsItemParent.Items.Add(zipItem);
                menuItems.Add(emailAsItemParent);


                var saveAsItem = new CertificateListMenuItem("Save as", eMenuItemType.PDF, blockGetCertListActions, null, supportMultipleCerts: true);
                // Save as follows the same pattern but calls GeneratePDF, which picks a zip name,
                // a single file or a folder from the compressed flag and the selection count.
                var saveAsPdfItem = new CertificateListMenuItem("PDF", eMenuItemType.PDF, blockGetCertListActions, () => { certificateActions.GeneratePDF(certificateActions.GetCertData_List.Invoke(), false); }, supportMultipleCerts: true);
                saveAsPdfItem.Click += this.Item_Click;
                saveAsItem.Items.Add(saveAsPdfItem);
                var saveAsZipItem = new CertificateListMenuItem("Zip", eMenuItemType.PDF, blockGetCertListActions, () => { certificateActions.GeneratePDF(certificateActions.GetCertData_List.Invoke(), true); }, supportMultipleCerts: true);
                saveAsZipItem.Click += this.Item_Click;
                saveAsItem.Items.Add(saveAsZipItem);
                menuItems.Add(saveAsItem);


                //Print
                var PrintItem = new CertificateListMenuItem("Print", eMenuItemType.Print, blockGetCertListActions, () => { certificateActions.PrintCertificate(certificateActions.GetCertData_List.Invoke()); }, supportMultipleCerts: true);
                // Print passes the full list, and PrintCertificate chooses batch or single output
                // from its count, so one item serves both cases.
                menuItems.Add(PrintItem);
            }


            // Sync Info uses the Server, Template and SentTo set rather than the Local and
            // SearchResults set, and it opens the window for a single certificate.
            var syncItem = new CertificateListMenuItem("Sync Info", eMenuItemType.SyncInfo, blockGetCertDataAction, () => { certificateActions.OpenSyncInfo(certificateActions.GetCertData.Invoke()); }, supportMultipleCerts: false);
            menuItems.Add(syncItem);

            //FInd In Cert List
            var findInCertListItem = new CertificateListMenuItem("Find in Cert List", eMenuItemType.FindInMainList, eCertListMode.Local | eCertListMode.Server | eCertListMode.SentTo, () => { certificateActions.FindInMainList(certificateActions.GetCertData.Invoke()); }, supportMultipleCerts: true);
            // This item carries its own mode set of Local, Server and SentTo, which matches
            // neither of the two shared sets.
            menuItems.Add(findInCertListItem);
            





            // Top-level items that have an action get their click handler here; the parent items
            // without one get none.
            foreach (CertificateListMenuItem item in menuItems)
            {
                {
                // The items are created fresh on each call, so a handler is never attached twice
                // to the same item.
                if (item.MenuItemAction != null)
                    item.Click += new System.Windows.RoutedEventHandler(Item_Click);

                }
            }

        }


        /// <summary>
        /// Runs the action of the item that was clicked; a sender of any other type is ignored.
        /// </summary>
        private void Item_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var menu = sender as CertificateListMenuItem;
            if (menu != null)
            {
                // The null-conditional invoke makes an item without an action do nothing if a
                // click ever reaches this handler.
                menu.MenuItemAction?.Invoke();
            }

           
        }

   
    }
}
