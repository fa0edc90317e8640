/*
 * Edits distribution-board records by building each record's certificate canvas from a bundled
 * JSON template, filled in from the property map saved in the record's Data. Focusing a grid row
 * loads that record's data and opens it in the editor. Built canvases are cached per record so
 * edits survive switching rows, and Save writes every cached map back. A circuit setup flyout can
 * replace the rows of the open certificate's table, and a grid context menu sends the selected
 * board to a syncable contact.
 */
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Helpers;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls;
using NorvaRo.Controls.SystemWindows;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Properties;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.DBDesigner
{
    public partial class DistributionBoardLibrary
    {
        private WelviMex.Controls_and_Objects.Models.DistributionBoardLibraryModel Model { get; set; }
        /// <summary>
        /// Cache of built certificates keyed by record, so returning to a row shows the same canvas
        /// with its unsaved edits instead of rebuilding from Data.
        /// </summary>
        private Dictionary<TAuxiliaryData, CertificateCanvasHolder> EditingCertificates = new Dictionary<TAuxiliaryData, CertificateCanvasHolder>();
        /// <summary>
        /// The holder shown in the editor; set to null when no row is focused.
        /// </summary>
        private CertificateCanvasHolder CurrentEditItem;
        /// <summary>
        /// Context-menu items created once by BuildMenus and added to the grid menu each time it
        /// opens.
        /// </summary>
        List<BarItem> ItemsLocal;
        public DistributionBoardLibrary()
        {
            this.InitializeComponent();
            this.Model = new DistributionBoardLibraryModel();
            // The board list is loaded only when this flag is set; otherwise the model starts
            // without it.
            if (TConst.GARRORA4_INIT_RUN)
            {
                Model.LoadDBList();
            }
            var circuitSetupControl = new CircuitDetailsSetupControl();
            circuitSetupControl.OnCircuitsCreated += CircuitDetupControl_OnCircuitsCreated;
            flyoutCircuits.AddControl(circuitSetupControl);
            // BuildMenus runs before the menu handler is attached, so ItemsLocal is already set
            // when the menu first opens.
            BuildMenus();
            this.gvAuxData.ShowGridMenu += GvAuxData_ShowGridMenu;
            this.DataContext = Model;
        }

        private void GvAuxData_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            Console.WriteLine("");
            // The same BarItem instances are reused on every opening.
            foreach(var item in ItemsLocal)
            {
                e.Customizations.Add(item);
            }
        }

        private void CircuitDetupControl_OnCircuitsCreated(List<AddCirucitModel> circuits)
        {
            if (CurrentEditItem != null)
            {
                // Only Yes replaces; No and Cancel both leave the table unchanged, as does having
                // no certificate open.
                if (MessageBox.Show("Would you like to replace the current circuit?", "Replace", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Only the first CertTable on the canvas is filled.
                    var table = CurrentEditItem.Canvas.Children.OfType<CertTable>().FirstOrDefault();

                    if (table != null)
                    {
                        // Existing rows are removed first, so the new circuits replace them rather
                        // than being appended.
                        table.BackingData.Clear();
                        foreach (var row in circuits)
                        {
                            var tableRow = table.CreateRow();

                            // A null row from CreateRow is skipped, so that circuit is silently
                            // dropped.
                            if (tableRow != null)
                            {
                                tableRow.SetPropertyValue("CircuitNumber", row.CircuitNumber, false);
                                tableRow.SetPropertyValue("Group", row.Group, false);
                                table.AddRow(tableRow);
                            }
                        }
                    }
                }
            }
        }

        private void BuildMenus()
        {
            ItemsLocal = new List<BarItem>();
            var contactSub = new BarSubItem()
            {
                Content = "Send To.."
            };
            // Contacts are read once at construction, so the submenu lists only those available
            // then.
            var contacts = App.ApplicationContainer.SyncronisationService.GetSyncableContacts();
            foreach (var contact in contacts)
            {
                var barItem = new BarButtonItem()
                {
                    Content = contact.DisplayName,
                    Tag = contact
                };
                barItem.ItemClick += MnuContactItem_ItemClick;
                contactSub.Items.Add(barItem);
            }
            ItemsLocal.Add(contactSub);
        }

        private void MnuContactItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            TContact contact = (e.Item as BarButtonItem).Tag as TContact;
            if (contact != null)
            {
                // The selection is read from the grid rather than the focused editor item, and its
                // data is loaded before AuxData is passed on.
                var selectedBoard = this.gcAudData.SelectedItem as BoardContainer;
                selectedBoard?.LoadData();
                var selectedBoards = selectedBoard?.AuxData;
                if (selectedBoards != null)
                {
                    App.ApplicationContainer.SyncronisationService.CreateSyncronisationItem<TAuxiliaryData>(selectedBoards, contact);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A new DBBoard record gets Add called, is appended to the list wrapped in a
            // BoardContainer, and opens straight in the editor.
            var newItem = new TAuxiliaryData();
            newItem.DataType = TAuxiliaryData.eAuxiliaryDataType.DBBoard;
            newItem.Description = "New DBBoard Board";
            newItem.Add();
            Model.DBoardList.Add(new BoardContainer(newItem));
            LoadEditor(newItem);
        }

        private void LoadEditor(TAuxiliaryData dataItem)
        {
            // The editor is emptied first so that only one canvas is shown at a time, including
            // when dataItem is null.
            cnvEditor.Children.Clear();
            if (dataItem == null)
            {
                CurrentEditItem = null;
                return;
            }
            if (EditingCertificates.ContainsKey(dataItem))
            {
                var cert = EditingCertificates[dataItem];
                CurrentEditItem = cert;
                cnvEditor.Children.Add(cert.Canvas);
                return;
            }
            // GetString keeps a leading byte order mark as U+FEFF, so it is trimmed before the
            // JSON is parsed.
            var jsonString = Encoding.UTF8.GetString(this.GetDBBoardData()).TrimStart('\uFEFF');
            var certificate = Certificate.LoadFromJSON(jsonString);
            var boardData = dataItem.Data;
            string curData = "";
            if (boardData != null)
            {
                curData = boardData;
            }
            // Empty or whitespace Data gives no map, and the certificate is populated from the
            // template alone; otherwise the saved map fills it in.
            var map = string.IsNullOrWhiteSpace(curData) ? null : PropertyMap.DeserializePropertyMap(curData);
            if (map != null)
            {
                Certificate.PopulateMap(certificate, map);
            }
            else
            {
                Certificate.PopulateMap(certificate);
            }
            var cb = new Builder(certificate, "", null, false, null);
            cb.BuildCertificate(Builder.eBuildMode.Canvas);
            var canvasList = cb.GetAsCanvas();
            // If the builder yields no canvas, nothing is shown or cached for this record.
            if (canvasList.Count > 0)
            {
                var canvas = canvasList[0];
                // These attached properties place the canvas in row 1, column 1 of its parent
                // layout.
                Grid.SetColumn(canvas, 1);
                Grid.SetRow(canvas, 1);
                cnvEditor.Children.Add(canvas);
                CurrentEditItem = new CertificateCanvasHolder(certificate, canvas);
                EditingCertificates.Add(dataItem, CurrentEditItem);
            }
        }

        private byte[] GetDBBoardData()
        {
            return Properties.Resources.DBBoard_Template;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every cached certificate is written, edited or not, and the cache is kept, so later
            // saves write them all again.
            foreach (var current in EditingCertificates)
            {
                current.Key.Data = PropertyMap.SerializeMap(current.Value.Cert.Map);
                current.Key.Update();
            }
        }

        private void TableView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // The list holds BoardContainers, read without their Data until opened.
            var newItem = e.NewRow as BoardContainer;
            // LoadData must run before AuxData is read; a null row passes null and clears the
            // editor.
            newItem?.LoadData();
            LoadEditor(newItem?.AuxData);
        }
    }

    /// <summary>
    /// Pairs a certificate with the canvas built from it: Cert.Map is what Save serializes, and
    /// Canvas is searched for the circuit table.
    /// </summary>
    public class CertificateCanvasHolder
    {
        public Certificate Cert { get; private set; }
        public CertCanvas Canvas { get; private set; }
        public CertificateCanvasHolder(Certificate cert, CertCanvas canvas)
        {
            this.Cert = cert;
            this.Canvas = canvas;
        }
    }
}
