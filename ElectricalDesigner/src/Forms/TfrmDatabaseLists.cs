/*
 * Builds pick-lists over database records. TfrmRecordList lays out a details list with OK and
 * Cancel and keeps each record in its row's Tag; its subclasses fill it with certificates or
 * library items and read the chosen record back through SelectedTag. TfrmCertificateList fills
 * only when Init is called, while TfrmOpenLibraryItem fills in its constructor. TfrmDeviceLibrary
 * binds the same library types to an editable grid and writes every item back on Save.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    /// <summary>
    /// A list of database records to pick one from; OK (or a double-click) accepts the selection.
    /// </summary>
    public class TfrmRecordList : TfrmBase
    {
        /// <summary>
        /// A single row can be selected, so SelectedTag looks only at the first selected item.
        /// HideSelection off keeps the choice visible while the buttons have focus.
        /// </summary>
        protected readonly ListView lvItems = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public TfrmRecordList(string title, params string[] columns)
        {
            this.Text = title;
            this.ClientSize = new System.Drawing.Size(560, 380);
            this.StartPosition = FormStartPosition.CenterParent;
            foreach (string c in columns)
            {
                // Each heading given to the constructor becomes one 170-pixel column, in the order
                // passed, and AddRow values fill those columns in the same order.
                lvItems.Columns.Add(c, 170);
            }
            // RightToLeft puts the first button added at the right, so Cancel ends up rightmost
            // with OK to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(new Button() { Text = "OK", DialogResult = DialogResult.OK });
            // The double-click closes the dialog with OK only when a row is selected, so a
            // double-click on empty space does nothing.
            lvItems.DoubleClick += (s, e) => { if (lvItems.SelectedItems.Count > 0) DialogResult = DialogResult.OK; };
            // The Fill list is added before the bottom panel, so the panel takes its strip first
            // and the list fills the space that is left.
            this.Controls.Add(lvItems);
            this.Controls.Add(buttons);
        }

        protected void AddRow(object tag, params string[] values)
        {
            lvItems.Items.Add(new ListViewItem(values) { Tag = tag });
        }

        protected object SelectedTag
        {
            // Gives null when nothing is selected.
            get { return lvItems.SelectedItems.Count > 0 ? lvItems.SelectedItems[0].Tag : null; }
        }
    }

    /// <summary>
    /// Certificates of the database, to open their boards.
    /// </summary>
    public class TfrmCertificateList : TfrmRecordList
    {
        public TfrmCertificateList() : base("Open from certificate", "ID", "Description", "Installation address")
        {
        }

        public int SelectedCertID
        {
            // Gives 0 when no row is selected or the row's tag is not a TCertificateData.
            get { return (SelectedTag as TCertificateData)?.ID ?? 0; }
        }

        public void Init()
        {
            foreach (TCertificateData cert in TCertificateData.GetList())
            {
                AddRow(cert, cert.ID.ToString(), cert.Description, cert.InstallationAdddress?.AddressOneLine);
            }
        }
    }

    /// <summary>
    /// Library items the designer can open: its own projects and certificate maps.
    /// </summary>
    public class TfrmOpenLibraryItem : TfrmRecordList
    {
        /// <summary>
        /// TfrmDeviceLibrary.Init uses this same array, so both windows list the same two types.
        /// </summary>
        public static readonly TAuxiliaryData.eAuxiliaryDataType[] LibraryTypes =
        {
            TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner,
            TAuxiliaryData.eAuxiliaryDataType.CertificateMap
        };

        public TfrmOpenLibraryItem() : base("Open from library", "ID", "Description", "Type")
        {
            // Rows are added in the order GetList_NODATA returns them.
            foreach (TAuxiliaryData item in TAuxiliaryData.GetList_NODATA(LibraryTypes))
            {
                AddRow(item, item.ID.ToString(), item.Description, item.DataType.ToString());
            }
        }

        public TAuxiliaryData SelectAuxData
        {
            // Gives null when nothing is selected.
            get { return SelectedTag as TAuxiliaryData; }
        }
    }

    /// <summary>
    /// The library of saved board designs: their descriptions can be changed here.
    /// </summary>
    public class TfrmDeviceLibrary : TfrmBase
    {
        private readonly DataGridView grid = new DataGridView() { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        /// <summary>
        /// This is the same list that the grid is bound to. Edits made in the grid change these
        /// objects directly, and Save writes them back.
        /// </summary>
        private List<TAuxiliaryData> items = new List<TAuxiliaryData>();

        public TfrmDeviceLibrary()
        {
            this.Text = "Library";
            this.ClientSize = new System.Drawing.Size(520, 360);
            this.StartPosition = FormStartPosition.CenterParent;
            // Because AutoGenerateColumns is off, only these two columns show, and ID cannot be
            // edited.
            grid.Columns.Add(new DataGridViewTextBoxColumn() { DataPropertyName = "ID", HeaderText = "ID", ReadOnly = true });
            grid.Columns.Add(new DataGridViewTextBoxColumn() { DataPropertyName = "Description", HeaderText = "Description", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(new Button() { Text = "OK", DialogResult = DialogResult.OK });
            this.Controls.Add(grid);
            this.Controls.Add(buttons);
        }

        public void Init()
        {
            items = TAuxiliaryData.GetList_NODATA(TfrmOpenLibraryItem.LibraryTypes);
            grid.DataSource = items;
        }

        public void Save()
        {
            // EndEdit commits the cell still being edited so its value reaches its object before
            // Update runs.
            grid.EndEdit();
            foreach (TAuxiliaryData item in items)
            {
                // Every listed item is updated, whether or not it was changed.
                item.Update();
            }
        }
    }
}
