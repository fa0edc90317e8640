/*
 * A settings panel that adds and removes an engineer's sync entries for site addresses,
 * certificates and certificate templates, as TContactSync records. Each add or remove button fills
 * a WorkerPackage with the chosen items, a snapshot of the engineer's current sync rows, and
 * completion and progress callbacks. BackgroundWorkerDoWork then starts the one shared worker, and
 * only when it is idle and no Skynet sync is flagged. On the worker thread, BgWorker_DoWork picks
 * AddItems or RemoveItems by action and package type. BgWorker_RunWorkerCompleted runs the
 * callback, marks the staff member for resync and releases the lock and the global flag. Init must
 * run before any button, because it creates the Model that the handlers read.
 */
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Models;
using WelviMex.Views.Reminders;
using WelviMex.Properties;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Garrora.Data;
using Garrora.ControlLibrary.Buttons;
using Garrora.Data.X;
using Garrora;
using Core;
using System.Data.OleDb;
using System.Windows.Input;

namespace WelviMex.Views.Other_Views.Tablet_Configuration
{
    /// <summary>
    /// Interaction logic for TabletConfiguration.xaml
    /// </summary>
    public partial class TabletConfiguration : UserControl
    {
        /// <summary>
        /// Used only when the database is Access. It sets how long, in milliseconds, the worker
        /// thread sleeps after an add or remove batch, between dropping the shared Access
        /// connection and forcing a garbage collection.
        /// </summary>
        const int ACCESS_THREAD_DELAY_MILLISECONDS = 3000;

        /// <summary>
        /// Stays null until Init runs, and every click handler dereferences it.
        /// </summary>
        public TabletConfigurationModel Model { get { return _model; } set { _model = value; } }
        private TabletConfigurationModel _model;

        /// <summary>
        /// Created on first use by BackgroundWorkerDoWork and reused after that. Its IsBusy state
        /// is what stops two jobs from this panel overlapping.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.ComponentModel.BackgroundWorker addCertificatesWorker;
        private System.ComponentModel.BackgroundWorker addcertTemplatesWorker;
        /// <summary>
        /// The package last handed to the worker. RunWorkerCompleted falls back to it when DoWork
        /// threw, because Result can't be read then.
        /// </summary>
        private WorkerPackage bgWorkerPackage;

        /// <summary>
        /// Called with true just before a job starts and with false when it completes. It may be
        /// null, so every call goes through ?.Invoke.
        /// </summary>
        private Action<bool> LockRequestAction { get; set; }
        /// <summary>
        /// Set by Init. RunWorkerCompleted sets ResyncRequired on it after every finished job,
        /// whether or not the job failed.
        /// </summary>
        public CStaffModel StaffModel { get; private set; }

        /// <summary>
        /// The handler passed in is stored before InitializeComponent, so it is available from the
        /// start.
        /// </summary>
        public TabletConfiguration(Action<bool> LockRequestHandler)
        {
            LockRequestAction = LockRequestHandler;
            InitializeComponent();

            // The three refresh buttons stay visible only on an Access database. On any other
            // database they are collapsed.
            if (Garrora.TContext.Current.DbConfig.DatabaseType != eDatabaseType.Access)
            {
                btnRefreshAddress.Visibility = btnRefreshCert.Visibility = btnRefreshTempalte.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the model from the staff member's contact and makes it the binding source. Call
        /// it again to switch the panel to another staff member.
        /// </summary>
        public void Init(CStaffModel staffModel)
        {
            StaffModel = staffModel;
            Model = new TabletConfigurationModel(staffModel.Contact);
            DataContext = Model;
        }
        /// <summary>
        /// Maps an X type to its T type by exact type match: XCertificateData to TCertificateData,
        /// XAddress to TAddress, XContactSync to TContactSync. Any other type, subclasses included,
        /// gives null, which AddItems then stores as a null ForeignObject.
        /// </summary>
        private Type TBaseFromXBase(Type xType)
        {
            if (xType == typeof(XCertificateData)) { return typeof(TCertificateData); }
            else if (xType == typeof(XAddress)) { return typeof(TAddress); }
            else if (xType == typeof(XContactSync)) { return typeof(TContactSync); }
            return null;
        }

        /// <summary>
        /// Runs on the worker thread and creates one sync record per item that passes the validity
        /// check. The counter rises for every item, skipped ones included, so progress numbers can
        /// jump. For example, with 4 items where the second is already synced, progress reports 1,
        /// 3 and 4 of 4. An item that throws is written to the console and skipped, and the loop
        /// carries on.
        /// </summary>
        public void AddItems<T>(List<T> items, List<XContactSync> currentSyncItems, WorkerPackage package, Func<List<XContactSync>, T, bool> isValidToAddAction) where T : XBase
        {
            int count = 0;

            foreach (T item in items)
            {
                count++;
                if (isValidToAddAction.Invoke(currentSyncItems, item))
                {
                    try
                    {
                        // Links the record to this engineer and to the item's own ID, table name
                        // and grouping.
                        var cs = new TContactSync(Model.Engineer.ID, item.ID, item.GetDBTableName, item.Grouping);
                        cs.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                        // Stores the full name of the mapped T type, such as the TAddress type
                        // name for an address. It is null when the type has no mapping.
                        cs.ForeignObject = TBaseFromXBase(item.GetType())?.ToString();
                        cs.Add();
                        cs.Update();
                        package.ProgressChangedAction?.Invoke(item, count, items.Count);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            // Runs after the loop even when no item was added. On Access it blocks the worker for
            // the delay, so completion fires at least three seconds later.
            if (Garrora.TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
            {
                TSuperBase.accessConnection = null; Thread.Sleep(ACCESS_THREAD_DELAY_MILLISECONDS); GC.Collect();
            }
        }
        /// <summary>
        /// Deletes sync records on the worker thread. Each item is itself a sync row, so its ID
        /// loads the record with the Archived read option. An item is deleted only if the predicate
        /// finds it in the snapshot taken at click time. Failures are logged and skipped, and
        /// progress fires only after a successful Delete.
        /// </summary>
        public void RemoveItems<T>(List<T> items, List<XContactSync> currentSyncItems, WorkerPackage package, Func<List<XContactSync>, T, bool> isValidTRemoveAction) where T : XBase
        {
            int count = 0;
            foreach (T item in items)
            {
                count++;
                if (isValidTRemoveAction.Invoke(currentSyncItems, item))
                {
                    try
                    {
                        TBase cs = new TContactSync(item.ID, TBase.eReadOptions.Archived);
                        // Object locking is switched off for this record before it is deleted.
                        cs.UseLockingForThisObject = false;
                        cs.Delete();
                        package.ProgressChangedAction?.Invoke(item, count, items.Count);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            if (Garrora.TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
            {
                TSuperBase.accessConnection = null; Thread.Sleep(ACCESS_THREAD_DELAY_MILLISECONDS); GC.Collect();
            }
        }
        /// <summary>
        /// Shows the remove-certificate button, which is not otherwise made visible in this code.
        /// </summary>
        internal void SetupForShell()
        {
            btn_RemoveSelctedCertificate.Visibility = Visibility.Visible;
        }

        #region Backgroudworker

        /// <summary>
        /// The only way a job starts. If the worker is busy, or the global Skynet flag is set, a
        /// message is shown and the package's completion callback is still invoked with true. That
        /// way, callers that disabled their buttons get them back and reload their lists even
        /// though nothing ran. Otherwise it requests the lock, remembers the package, starts the
        /// worker and sets the flag.
        /// </summary>
        private void BackgroundWorkerDoWork(WorkerPackage package)
        {
            if (bgWorker == null)
            {
                bgWorker = new System.ComponentModel.BackgroundWorker();
                bgWorker.WorkerReportsProgress = true;
                bgWorker.DoWork += BgWorker_DoWork;
                bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
                bgWorker.ProgressChanged += BgWorker_ProgressChanged;
            }
            // The busy check comes before the global flag check, so a job still running in this
            // panel gets the "task running" message rather than the sync one.
            if (!bgWorker.IsBusy)
            {
                if (!Garrora.Settings.Skynet.SkynetSyncInProgress)
                {
                    LockRequestAction?.Invoke(true);
                    bgWorkerPackage = package;
                    bgWorker.RunWorkerAsync(package);
                    Garrora.Settings.Skynet.SkynetSyncInProgress = true;
                }
                else
                {
                    System.Windows.MessageBox.Show("There is currently a sync in progress, please wait for it to complete before adding syncable items", "Sync", MessageBoxButton.OK, MessageBoxImage.Hand);
                    package.ComplateAction?.Invoke(true);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Please wait for the current task to finish before starting a new one", "Task Running", MessageBoxButton.OK, MessageBoxImage.Hand);
                package.ComplateAction?.Invoke(true);
            }
        }

        /// <summary>
        /// Never raised, because progress is not reported through ReportProgress. Packages push
        /// progress through their own ProgressChangedAction, via the Dispatcher.
        /// </summary>
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Success means DoWork finished without an exception. When it did throw, the callback gets
        /// false, and the add handlers below then skip reloading and leave their buttons disabled.
        /// The resync mark, the lock release and the flag reset happen on both success and failure.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var package = e.Error == null ? e.Result as WorkerPackage : bgWorkerPackage;
            package?.ComplateAction?.Invoke(e.Error == null);
            StaffModel.ResyncRequired = true;
            //remove lock
            LockRequestAction?.Invoke(false);
            Garrora.Settings.Skynet.SkynetSyncInProgress = false;

        }

        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The package is echoed into Result so RunWorkerCompleted can find its ComplateAction;
            // if DoWork throws, reading Result there would rethrow the error, so it takes the
            // package kept in bgWorkerPackage instead.
            e.Result = e.Argument;
            var package = e.Argument as WorkerPackage;
            if (package != null)
            {
                // The batcher's scope spans the whole add or remove pass, including the Access
                // cleanup at the end of AddItems. It is disposed before the worker completes.
                using (new TContactSync.ContactSyncBatcher())
                {
                    switch (package.ActionType)
                    {
                        // An address is skipped when any current sync row already has its
                        // Grouping. A certificate is skipped when a row's ForeignID equals its ID.
                        // Any other package type does nothing, and the job still completes
                        // successfully. ConvertAll throws an InvalidCastException if an item has
                        // the wrong type, and that surfaces as e.Error.
                        case WorkerPackage.eActionType.Add:
                            {
                                if (package.PackageType == typeof(XAddress))
                                {
                                    AddItems(package.WorkerItems.ConvertAll(o => (XAddress)o), package.CurrentSyncItems, package, (list, item) => { return !list.Exists(o => o.Grouping == item.Grouping); });
                                }
                                else if (package.PackageType == typeof(XCertificateData))
                                {
                                    AddItems(package.WorkerItems.ConvertAll(o => (XCertificateData)o), package.CurrentSyncItems, package, (list, item) => { return !list.Exists(o => o.ForeignID == item.ID); });
                                }
                                break;
                            }
                        // Only XContactSync packages are handled. Each item must match a row in
                        // the snapshot by ID.
                        case WorkerPackage.eActionType.Remove:
                            {
                                if (package.PackageType == typeof(XContactSync))
                                {
                                    RemoveItems(package.WorkerItems.ConvertAll(o => (XContactSync)o), package.CurrentSyncItems, package, (list, item) => { return list.Find(o => o.ID == item.ID) != null; });
                                }
                                break;
                            }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Shows or collapses a progress panel; the add and remove handlers use it to show their
        /// progress panel while a job runs and hide it when it ends.
        /// </summary>
        private void ProcessStartFeatures(StackPanel pnl, bool show)
        {
            pnl.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Sites
        /// <summary>
        /// The dialog is preloaded with the engineer's name and current site addresses. Only when
        /// it returns true are both site buttons disabled and a job queued.
        /// </summary>
        private void btn_AddSites_Click(object sender, RoutedEventArgs e)
        {
            SelectCompaniesAndSites dlg = new SelectCompaniesAndSites();
            dlg.Owner = Application.Current.MainWindow;
            dlg.init(Model.Engineer.DisplayName, Model.SiteAddresses.ToList());
            if (dlg.ShowDialog() == true)
            {
                btn_AddSites.IsEnabled = false;
                btn_RemoveSelctedSites.IsEnabled = false;
                WorkerPackage package = new WorkerPackage(typeof(XAddress)) { ActionType = WorkerPackage.eActionType.Add, WorkerItems = new List<XBase>(dlg.SelectedAddresses), CurrentSyncItems = Garrora.Data.X.XGetters.XContactSyncGetters.GetXContactSyncForAddresses(Model.Engineer.ID), ComplateAction = (success) =>
                {
                    // The buttons are re-enabled and the list reloaded only on success. The status
                    // text is cleared in either case by the block that follows.
                    if (success)
                    {
                        Model.LoadSiteAddresses();
                        btn_AddSites.IsEnabled = true;
                        btn_RemoveSelctedSites.IsEnabled = true;
                        ProcessStartFeatures(pnlProgressAddress, false);
                    }
                    { lbAddressStatus.Text = ""; }
                },
                    ProgressChangedAction = (item, count, total) =>
                    {
                        // Runs on the worker thread. Dispatcher.Invoke moves the update onto the
                        // UI thread and blocks the worker until it is done.
                        this.Dispatcher.Invoke(() =>
                        {
                            ProcessStartFeatures(pnlProgressAddress, true);
                            lbAddressStatus.Text = $"Adding site {count} of {total}";
                        });
                    }
                };

                BackgroundWorkerDoWork(package);
            }
        }
        /// <summary>
        /// The wait cursor only covers building and queuing the job, because the work runs
        /// asynchronously. The finally block restores the arrow as soon as the job is queued or
        /// refused. With no selection, nothing happens.
        /// </summary>
        private void btn_RemoveSelctedSites_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            try
            {
                if (GC_CompaniesAndSites.SelectedItems.Count > 0)
                {
                    // OfType keeps only sync rows from the selection, so any selected item of
                    // another type is dropped.
                    List<XContactSync> items = new List<XContactSync>(GC_CompaniesAndSites.SelectedItems.OfType<XContactSync>().ToList());
                    WorkerPackage package = new WorkerPackage(typeof(XContactSync)) { ActionType = WorkerPackage.eActionType.Remove, WorkerItems = new List<XBase>(items), CurrentSyncItems = Garrora.Data.X.XGetters.XContactSyncGetters.GetXContactSyncForAddresses(Model.Engineer.ID), ComplateAction = (success) =>
                    {
                        if (success)
                        {
                            lbAddressStatus.Text = "";
                            ProcessStartFeatures(pnlProgressAddress, false);
                        }
                    },
                        ProgressChangedAction = (item, count, total) =>
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                ProcessStartFeatures(pnlProgressAddress, true);
                                lbAddressStatus.Text = $"Removing site {count} of {total}";
                                // The site leaves the bound list one item at a time, and only
                                // after its record was deleted, because progress is reported only
                                // after Delete.
                                Model.RemoveSiteByID(item.ID);
                            });
                        }
                    };

                    BackgroundWorkerDoWork(package);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
        #region Certificates
        /// <summary>
        /// Only the add button is disabled here, so removal stays available while certificates are
        /// being added.
        /// </summary>
        private void btn_AddCeritfcates_Click(object sender, RoutedEventArgs e)
        {
            SelectCertificatesWindow dlg = new SelectCertificatesWindow();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Init(Model.Ceritficates.ToList(), false);
            if (dlg.ShowDialog() == true)
            {
                btn_AddCeritfcates.IsEnabled = false;
                // Only this engineer's sync rows are read, as on the template and remove paths, so
                // a certificate already synced to another engineer is still added for this one.
                WorkerPackage package = new WorkerPackage(typeof(XCertificateData)) { ActionType = WorkerPackage.eActionType.Add, WorkerItems = new List<XBase>(dlg.SelectedCerts), CurrentSyncItems = Garrora.Data.X.XGetters.XContactSyncGetters.GetXContactSyncForCertificates(Model.Engineer.ID), ComplateAction = (success) =>
                {
                    if (success)
                    {
                        Model.LoadCertificatesContactSync();
                        btn_AddCeritfcates.IsEnabled = true;
                        ProcessStartFeatures(pnlProgressCertificate, false);
                    }
                    lbCertificateStatus.Text = "";
                },
                    ProgressChangedAction = (item, count, total) =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            ProcessStartFeatures(pnlProgressCertificate, true);
                            lbCertificateStatus.Text = $"Adding certificate {count} of {total}";
                        });
                    }
                };
                BackgroundWorkerDoWork(package);
            }
        }
        /// <summary>
        /// Same flow as site removal. On success it also reloads the certificate sync list, after
        /// the per-item removals made during progress.
        /// </summary>
        private void btn_RemoveSelctedCertificate_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            try
            {
                if (GC_Certificates.SelectedItems.Count > 0)
                {
                    List<XContactSync> selectedCS = new List<XContactSync>(GC_Certificates.SelectedItems.OfType<XContactSync>().ToList());
                    WorkerPackage package = new WorkerPackage(typeof(XContactSync)) { ActionType = WorkerPackage.eActionType.Remove, WorkerItems = new List<XBase>(selectedCS), CurrentSyncItems = Garrora.Data.X.XGetters.XContactSyncGetters.GetXContactSyncForCertificates(Model.Engineer.ID), ComplateAction = (success) =>
                    {
                        if (success)
                        {
                            Model.LoadCertificatesContactSync();
                            lbCertificateStatus.Text = "";
                            ProcessStartFeatures(pnlProgressCertificate, false);
                        }
                    },
                        ProgressChangedAction = (item, count, total) =>
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                ProcessStartFeatures(pnlProgressCertificate, true);
                                lbCertificateStatus.Text = $"Removing Certificate {count} of {total}";
                                // Removes the row from the bound list once its record is deleted,
                                // on the UI thread.
                                Model.RemoveCertByID(item.ID);
                            });
                        }
                    };
                    BackgroundWorkerDoWork(package);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
        #region CertificateTemplates

        /// <summary>
        /// Uses the same certificate dialog with its second flag set to true. The package type and
        /// the sync getter are the same as for certificates, so a template is skipped when its ID
        /// already appears as a ForeignID in this engineer's certificate sync rows.
        /// </summary>
        private void btn_AddCeritfcateTemplate_Click(object sender, RoutedEventArgs e)
        {
            SelectCertificatesWindow dlg = new SelectCertificatesWindow();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Init(Model.CeritficateTemplates.ToList(), true);
            if (dlg.ShowDialog() == true)
            {
                btn_AddCeritfcateTemplate.IsEnabled = false;
                btn_RemoveSelctedCertificateTemplate.IsEnabled = false;
                WorkerPackage package = new WorkerPackage(typeof(XCertificateData)) { ActionType = WorkerPackage.eActionType.Add, WorkerItems = new List<XBase>(dlg.SelectedCerts), CurrentSyncItems = Garrora.Data.X.XGetters.XContactSyncGetters.GetXContactSyncForCertificates(Model.Engineer.ID), ComplateAction = (success) =>
                {
                    if (success)
                    {
                        Model.LoadTemplateCertfificateContactSyncs();
                        btn_AddCeritfcateTemplate.IsEnabled = true;
                        btn_RemoveSelctedCertificateTemplate.IsEnabled = true;
                        ProcessStartFeatures(pnlProgressTemplate, false);
                    }
                    lbTemplateStatus.Text = "";
                },
                    ProgressChangedAction = (item, count, total) =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            ProcessStartFeatures(pnlProgressTemplate, true);
                            lbTemplateStatus.Text = $"Adding template {count} of {total}";
                        });
                    }
                };
                BackgroundWorkerDoWork(package);
            }
        }
        /// <summary>
        /// Same flow as certificate removal, but it reloads the template sync list on success.
        /// </summary>
        private void btn_RemoveSelctedCertificateTemplate_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            try
            {
                if (GC_CertificateTemplates.SelectedItems.Count > 0)
                {
                    List<XContactSync> selectedCS = new List<XContactSync>(GC_CertificateTemplates.SelectedItems.OfType<XContactSync>().ToList());
                    WorkerPackage package = new WorkerPackage(typeof(XContactSync)) { ActionType = WorkerPackage.eActionType.Remove, WorkerItems = new List<XBase>(selectedCS), CurrentSyncItems = Garrora.Data.X.XGetters.XContactSyncGetters.GetXContactSyncForCertificates(Model.Engineer.ID), ComplateAction = (success) =>
                    {
                        if (success)
                        {
                            Model.LoadTemplateCertfificateContactSyncs();
                            lbTemplateStatus.Text = "";
                            ProcessStartFeatures(pnlProgressTemplate, false);
                        }
                    },
                        ProgressChangedAction = (item, count, total) =>
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                ProcessStartFeatures(pnlProgressTemplate, true);
                                lbTemplateStatus.Text = $"Removing Template {count} of {total}";
                                Model.RemoveTemplateByID(item.ID);
                            });
                        }
                    };
                    BackgroundWorkerDoWork(package);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
        #region Necesary Event Handlers
        /// <summary>
        /// Clears any selection when a grid loads, so the remove buttons act only on rows the user
        /// picks.
        /// </summary>
        private void GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as GridControl)?.UnselectAll();

        }
        /// <summary>
        /// Reloads the model's data in place through Init on the existing Model.
        /// </summary>
        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            Model.Init();
        }
        #endregion
        #region Group Select e.Handlers
        /// <summary>
        /// Selects every direct child row of the clicked group. The group's child rows are selected
        /// by index, from 0 to the count minus 1; a group with 3 children selects its rows at
        /// indices 0, 1 and 2. Wrapping the loop in Begin and EndSelection makes the grid take the
        /// changes as one batch.
        /// </summary>
        private void GC_CompaniesAndSites_OnGroupSelection(object sender, GridExtentions.GroupSelectionEventArgs e)
        {
            var cc = e.Grid.GetChildRowCount(e.GroupHandle);
            e.Grid.BeginSelection();
            for (int i = 0; i < cc; i++)
            {
                int childHandle = e.Grid.GetChildRowHandle(e.GroupHandle, i);
                e.Grid.SelectItem(childHandle);
            }
            e.Grid.EndSelection();

        }
        #endregion
        /// <summary>
        /// Describes one job. PackageType chooses the cast in DoWork, and CurrentSyncItems is a
        /// snapshot read on the UI thread when the button was clicked. The completion callback runs
        /// on the UI thread, or at once when the job is refused. The progress callback runs on the
        /// worker thread with the item, its 1-based position and the total.
        /// </summary>
        public class WorkerPackage
        {
            public Type PackageType { get; set; }
            public eActionType ActionType { get; set; }
            public List<XBase> WorkerItems { get; set; }
            public List<XContactSync> CurrentSyncItems { get; set; }
            public enum eActionType { Add, Remove }
            public Action<bool> ComplateAction { get; set; }
            public Action<XBase, int, int> ProgressChangedAction { get; set; }
            /// <summary>
            /// Only the type is set here; the caller fills every other member through an object
            /// initializer.
            /// </summary>
            public WorkerPackage(Type t) { PackageType = t; }
        }

    }
}
