/*
 * Code-behind for a grid of certificate reminders that lets the user delete or edit reminders and
 * then reloads the grid. The delete menu item is built at construction only when the user holds
 * the delete privilege, and it is put back into the grid view's context menu each time that menu
 * opens. Every reload goes through the RemindersMain found in the grid's DataContext and reuses
 * its active filter criteria. The grid's column setup comes from a FoxyConfig that names
 * XCertificateReminder and a fixed list of default fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvaRo.GeneralControls.Design;
using WelviMex.Models;
using Garrora.Data;
using Garrora.Data.X;
using DevExpress.Xpf.Grid;

namespace WelviMex.Views.Reminders
{
    public partial class RemindersListControl : UserControl
    {
        /// <summary>
        /// Filled once in the constructor and reused on every context-menu opening; stays empty for
        /// users without the delete privilege.
        /// </summary>
        private List<MenuItem> menuItems;

        public RemindersListControl()
        {
            InitializeComponent();

            this.menuItems = new List<MenuItem>();

            // The privilege is read once here, so the menu does not change later in the control's
            // lifetime.
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanDeleteRemindersCertificate))
            {
                var mnuDeleteReminder = new MenuItem()
                {
                    Header = "Delete Reminder"
                };
                mnuDeleteReminder.Click += this.MnuDeleteReminder_Click;
                this.menuItems.Add(mnuDeleteReminder);
            }
        }

        private void MnuDeleteReminder_Click(object sender, RoutedEventArgs e)
        {
            // Each selected row is read again by its ID before Delete is called; with no rows
            // selected nothing is deleted, but the refresh below still runs.
            foreach (var sr in this.GC_ReminderList.SelectedItems.Cast<XCertificateReminder>())
            {
                var xReminder = new TCertificateReminder(sr.ID, TBase.DefaultReadOption);
                xReminder?.Delete();
            }

            // The refresh comes after the loop so the grid reloads once for the whole batch,
            // keeping the current filter.
            var root = this.GC_ReminderList.DataContext as RemindersMain;
            root?.RefreshReminders(root.ActiveFilterCriteria, true);
        }

        private void GC_ReminderList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Unlike delete, the edit privilege is checked on every double-click.
                if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanEditRemindersCertificate))
                {
                    var gc = sender as GridControl;
                    var selectedReminder = gc.SelectedItem as XCertificateReminder;
                    if (selectedReminder != null)
                    {
                        // The dialog edits a reminder freshly read by ID, not the grid's row
                        // object.
                        var rw = new ReminderWindow(new CertificateReminderModel(new TCertificateReminder(selectedReminder.ID, TBase.DefaultReadOption)));
                        var result = rw.ShowDialog();
                        // ShowDialog returns a nullable bool, so only an explicit true triggers a
                        // reload; a cancelled dialog leaves the grid as it is.
                        if (result == true)
                        {
                            var root = gc.DataContext as RemindersMain;
                            root?.RefreshReminders(root.ActiveFilterCriteria, true);
                        }

                        // Runs whether or not the dialog was confirmed.
                        App.ApplicationContainer.PromptReminderWindow();
                    }
                }
                else
                {
                    App.ApplicationContainer.PrivilegeBox(Garrora.TConst.ePriv.CanEditRemindersCertificate, "https://redirect.example/37/");
                }
            }
            catch
            {

            }
        }

        private void TableView_ShowGridMenu(object sender, DevExpress.Xpf.Grid.GridMenuEventArgs e)
        {

        }

        /// <summary>
        /// The visible column names are not used; the full list is reloaded with the active filter.
        /// </summary>
        private void GC_ReminderList_OnRequestData(List<string> visibleColumnsFieldNames)
        {
            var root = this.GC_ReminderList.DataContext as RemindersMain;
            root?.RefreshReminders(root.ActiveFilterCriteria, true);
        }

        private void FoxyGridView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var gv = sender as DevExpress.Xpf.Grid.TableView;
            if (gv != null)
            {
                var cm = gv.ContextMenu;
                if (cm != null)
                {
                    // Clearing first stops items from piling up, since the same MenuItem instances
                    // are added again on each opening.
                    cm.Items.Clear();

                    foreach (var mi in this.menuItems)
                    {
                        cm.Items.Add(mi);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is false, so fields are taken from XCertificateReminder by reflection; the
        /// default names are copied into a new list.
        /// </summary>
        private FoxyConfig GC_ReminderList_OnRequestFoxyConfig()
        {
            return new FoxyConfig()
            {
                Context = "Reminders_List_Control_WPF",
                UseDefaultFieldsRatherThanRelfection = false,
                Type = typeof(XCertificateReminder),
                DefaultFieldNames = new List<string>(this.GetDefaultFieldNames())
            };
        }

        /// <summary>
        /// Builds a new array on each call, so changes to one config's list do not reach another.
        /// </summary>
        private string[] GetDefaultFieldNames()
        {
            return new[] {
                "ReminderDueDate",
                "ReminderDueIn",
                "CompanyName",
                "ReminderTypeText",
                "ReminderDays",
                "Notes_PlainText",
                "ReminderEnabled"
            };
        }
    }
}
