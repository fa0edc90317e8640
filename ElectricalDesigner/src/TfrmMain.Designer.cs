namespace ElectricalDesigner
{
    partial class TfrmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TfrmMain));
            Garrora.CertificateBuilder.Core.DBD.CableRenderer cableRenderer1 = new Garrora.CertificateBuilder.Core.DBD.CableRenderer();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.canvas1 = new ElectricalDesigner.Controls.Canvas();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.btnZoomIn = new System.Windows.Forms.ToolStripButton();
            this.btnZoomOut = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnBez = new System.Windows.Forms.ToolStripButton();
            this.btnVisibleCircuits = new System.Windows.Forms.ToolStripButton();
            this.btnProjecTtitle = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tbFind = new System.Windows.Forms.ToolStripTextBox();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButton2 = new System.Windows.Forms.ToolStripDropDownButton();
            this.showPagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnNew = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOpenDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.fromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnPrint = new System.Windows.Forms.ToolStripDropDownButton();
            this.singlePageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.multiPageWIPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnLibrary = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.btnDebug = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbStruct = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.Images.AddRange(new System.Drawing.Image[] { global::ElectricalDesigner.Properties.Resources.empty, global::ElectricalDesigner.Properties.Resources.cu, global::ElectricalDesigner.Properties.Resources.circuit_icon, global::ElectricalDesigner.Properties.Resources.supply_icon });
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "empty.png");
            this.imageList1.Images.SetKeyName(1, "cu.png");
            this.imageList1.Images.SetKeyName(2, "circuit_icon.png");
            this.imageList1.Images.SetKeyName(3, "supply_icon.png");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.panel1.Controls.Add(this.canvas1);
            this.panel1.Controls.Add(this.toolStrip2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(186, 40);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1101, 632);
            this.panel1.TabIndex = 7;
            // 
            // canvas1
            // 
            this.canvas1.AllowDrop = true;
            cableRenderer1.ShowDebugInfo = false;
            cableRenderer1.UseBezier = false;
            this.canvas1.CableRenderer = cableRenderer1;
            this.canvas1.DisplayMode = ElectricalDesigner.Controls.Canvas.eDisplayMode.FlowLayout;
            this.canvas1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.canvas1.GridSpacingX = 2F;
            this.canvas1.HideNoSupplyingCircuits = false;
            this.canvas1.Location = new System.Drawing.Point(0, 25);
            this.canvas1.Name = "canvas1";
            this.canvas1.ShowDebugInfo = false;
            this.canvas1.ShowPageBoundries = false;
            this.canvas1.ShowProjectTitle = true;
            this.canvas1.Size = new System.Drawing.Size(1101, 607);
            this.canvas1.TabIndex = 3;
            this.canvas1.UseBezier = true;
            this.canvas1.OnAddCircuitsToBoard += new ElectricalDesigner.Controls.Canvas.OnAddCircuitsToBoardHandler(this.canvas1_OnAddCircuitsToBoard);
            this.canvas1.OnAddCommentNode += new ElectricalDesigner.Controls.Canvas.OnAddCommentNodeHandler(this.canvas1_OnAddCommentNode);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefresh,
            this.btnZoomIn,
            this.btnZoomOut,
            this.toolStripSeparator2,
            this.btnBez,
            this.btnVisibleCircuits,
            this.btnProjecTtitle,
            this.toolStripSeparator3,
            this.toolStripLabel1,
            this.tbFind,
            this.btnClear,
            this.toolStripSeparator4,
            this.toolStripDropDownButton2});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1101, 25);
            this.toolStrip2.TabIndex = 2;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnRefresh
            // 
            this.btnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRefresh.Enabled = false;
            this.btnRefresh.Image = global::ElectricalDesigner.Properties.Resources.Refresh_grey_16xMD;
            this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(23, 22);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnRefresh.Click += new System.EventHandler(this.BtnRefresh_Click);
            // 
            // btnZoomIn
            // 
            this.btnZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoomIn.Enabled = false;
            this.btnZoomIn.Image = global::ElectricalDesigner.Properties.Resources.ZoomIn_16x;
            this.btnZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new System.Drawing.Size(23, 22);
            this.btnZoomIn.Text = "Zoom In";
            this.btnZoomIn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnZoomIn.Click += new System.EventHandler(this.BtnZoomIn_Click);
            // 
            // btnZoomOut
            // 
            this.btnZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoomOut.Enabled = false;
            this.btnZoomOut.Image = global::ElectricalDesigner.Properties.Resources.ZoomOut_16x;
            this.btnZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new System.Drawing.Size(23, 22);
            this.btnZoomOut.Text = "Zoom out";
            this.btnZoomOut.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnZoomOut.Click += new System.EventHandler(this.BtnZoomOut_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnBez
            // 
            this.btnBez.Checked = true;
            this.btnBez.CheckState = System.Windows.Forms.CheckState.Checked;
            this.btnBez.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBez.Enabled = false;
            this.btnBez.Image = ((System.Drawing.Image)(resources.GetObject("btnBez.Image")));
            this.btnBez.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBez.Name = "btnBez";
            this.btnBez.Size = new System.Drawing.Size(23, 22);
            this.btnBez.Text = "Circuit Style";
            this.btnBez.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnBez.Click += new System.EventHandler(this.btnBez_Click);
            // 
            // btnVisibleCircuits
            // 
            this.btnVisibleCircuits.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnVisibleCircuits.Enabled = false;
            this.btnVisibleCircuits.Image = ((System.Drawing.Image)(resources.GetObject("btnVisibleCircuits.Image")));
            this.btnVisibleCircuits.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVisibleCircuits.Name = "btnVisibleCircuits";
            this.btnVisibleCircuits.Size = new System.Drawing.Size(23, 22);
            this.btnVisibleCircuits.Text = "Supplying Circuits";
            this.btnVisibleCircuits.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnVisibleCircuits.Click += new System.EventHandler(this.btnVisibleCircuits_Click);
            // 
            // btnProjecTtitle
            // 
            this.btnProjecTtitle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnProjecTtitle.Image = ((System.Drawing.Image)(resources.GetObject("btnProjecTtitle.Image")));
            this.btnProjecTtitle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnProjecTtitle.Name = "btnProjecTtitle";
            this.btnProjecTtitle.Size = new System.Drawing.Size(23, 22);
            this.btnProjecTtitle.Text = "Show Project Title";
            this.btnProjecTtitle.Click += new System.EventHandler(this.btnProjecTtitle_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(30, 22);
            this.toolStripLabel1.Text = "Find";
            // 
            // tbFind
            // 
            this.tbFind.Enabled = false;
            this.tbFind.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.tbFind.Name = "tbFind";
            this.tbFind.Size = new System.Drawing.Size(100, 25);
            this.tbFind.TextChanged += new System.EventHandler(this.tbFind_TextChanged);
            // 
            // btnClear
            // 
            this.btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(23, 22);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripDropDownButton2
            // 
            this.toolStripDropDownButton2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showPagesToolStripMenuItem});
            this.toolStripDropDownButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton2.Image")));
            this.toolStripDropDownButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton2.Name = "toolStripDropDownButton2";
            this.toolStripDropDownButton2.Size = new System.Drawing.Size(123, 22);
            this.toolStripDropDownButton2.Text = "Drawing options";
            this.toolStripDropDownButton2.Visible = false;
            // 
            // showPagesToolStripMenuItem
            // 
            this.showPagesToolStripMenuItem.Name = "showPagesToolStripMenuItem";
            this.showPagesToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.showPagesToolStripMenuItem.Text = "Show Page Boundries";
            this.showPagesToolStripMenuItem.Click += new System.EventHandler(this.showPagesToolStripMenuItem_Click);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(183, 40);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 632);
            this.splitter1.TabIndex = 6;
            this.splitter1.TabStop = false;
            // 
            // treeView1
            // 
            this.treeView1.BackColor = System.Drawing.Color.White;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.ForeColor = System.Drawing.Color.DimGray;
            this.treeView1.FullRowSelect = true;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Indent = 10;
            this.treeView1.Location = new System.Drawing.Point(0, 19);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.ShowRootLines = false;
            this.treeView1.Size = new System.Drawing.Size(183, 635);
            this.treeView1.TabIndex = 0;
            this.treeView1.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeView1_BeforeCollapse);
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeView1_BeforeExpand);
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeView1_NodeMouseClick);
            this.treeView1.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeView1_NodeMouseDoubleClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNew,
            this.toolStripSeparator1,
            this.btnOpenDropDown,
            this.btnSave,
            this.btnPrint,
            this.btnLibrary,
            this.toolStripButton2,
            this.toolStripButton1,
            this.toolStripSeparator5,
            this.toolStripButton4,
            this.btnDebug});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1287, 40);
            this.toolStrip1.Stretch = true;
            this.toolStrip1.TabIndex = 4;
            // 
            // btnNew
            // 
            this.btnNew.Image = ((System.Drawing.Image)(resources.GetObject("btnNew.Image")));
            this.btnNew.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(111, 37);
            this.btnNew.Text = "New Project";
            this.btnNew.Click += new System.EventHandler(this.ToolStripButton1_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 40);
            // 
            // btnOpenDropDown
            // 
            this.btnOpenDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fromFileToolStripMenuItem,
            this.fromLibraryToolStripMenuItem,
            this.fromCertificateToolStripMenuItem});
            this.btnOpenDropDown.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenDropDown.Image")));
            this.btnOpenDropDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnOpenDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOpenDropDown.Name = "btnOpenDropDown";
            this.btnOpenDropDown.Size = new System.Drawing.Size(85, 37);
            this.btnOpenDropDown.Text = "Open";
            this.btnOpenDropDown.Click += new System.EventHandler(this.ToolStripButton2_Click);
            // 
            // fromFileToolStripMenuItem
            // 
            this.fromFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("fromFileToolStripMenuItem.Image")));
            this.fromFileToolStripMenuItem.Name = "fromFileToolStripMenuItem";
            this.fromFileToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.fromFileToolStripMenuItem.Text = "From File...";
            this.fromFileToolStripMenuItem.Visible = false;
            this.fromFileToolStripMenuItem.Click += new System.EventHandler(this.fromFileToolStripMenuItem_Click);
            // 
            // fromLibraryToolStripMenuItem
            // 
            this.fromLibraryToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("fromLibraryToolStripMenuItem.Image")));
            this.fromLibraryToolStripMenuItem.Name = "fromLibraryToolStripMenuItem";
            this.fromLibraryToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.fromLibraryToolStripMenuItem.Text = "From Library...";
            this.fromLibraryToolStripMenuItem.Click += new System.EventHandler(this.fromLibraryToolStripMenuItem_Click);
            // 
            // fromCertificateToolStripMenuItem
            // 
            this.fromCertificateToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("fromCertificateToolStripMenuItem.Image")));
            this.fromCertificateToolStripMenuItem.Name = "fromCertificateToolStripMenuItem";
            this.fromCertificateToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.fromCertificateToolStripMenuItem.Text = "From Certificate...";
            this.fromCertificateToolStripMenuItem.Visible = false;
            this.fromCertificateToolStripMenuItem.Click += new System.EventHandler(this.fromCertificateToolStripMenuItem_Click);
            // 
            // btnSave
            // 
            this.btnSave.Enabled = false;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(71, 37);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.ToolStripButton3_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.singlePageToolStripMenuItem,
            this.multiPageWIPToolStripMenuItem});
            this.btnPrint.Enabled = false;
            this.btnPrint.Image = ((System.Drawing.Image)(resources.GetObject("btnPrint.Image")));
            this.btnPrint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(81, 37);
            this.btnPrint.Text = "Print";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // singlePageToolStripMenuItem
            // 
            this.singlePageToolStripMenuItem.Name = "singlePageToolStripMenuItem";
            this.singlePageToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.singlePageToolStripMenuItem.Text = "Current View";
            this.singlePageToolStripMenuItem.Click += new System.EventHandler(this.singlePageToolStripMenuItem_Click);
            // 
            // multiPageWIPToolStripMenuItem
            // 
            this.multiPageWIPToolStripMenuItem.Name = "multiPageWIPToolStripMenuItem";
            this.multiPageWIPToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.multiPageWIPToolStripMenuItem.Text = "Multi Page (WIP)";
            this.multiPageWIPToolStripMenuItem.Visible = false;
            this.multiPageWIPToolStripMenuItem.Click += new System.EventHandler(this.multiPageWIPToolStripMenuItem_Click);
            // 
            // btnLibrary
            // 
            this.btnLibrary.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnLibrary.Image = ((System.Drawing.Image)(resources.GetObject("btnLibrary.Image")));
            this.btnLibrary.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnLibrary.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLibrary.Name = "btnLibrary";
            this.btnLibrary.Size = new System.Drawing.Size(99, 37);
            this.btnLibrary.Text = "Cert Tools";
            this.btnLibrary.Click += new System.EventHandler(this.btnLibrary_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(140, 37);
            this.toolStripButton2.Text = "Project Properties";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click_1);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton1.ForeColor = System.Drawing.Color.Black;
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(89, 37);
            this.toolStripButton1.Text = "Toolbox";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click_1);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 40);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton4.Image")));
            this.toolStripButton4.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(72, 37);
            this.toolStripButton4.Text = "View";
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton3_Click_2);
            // 
            // btnDebug
            // 
            this.btnDebug.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnDebug.Image = ((System.Drawing.Image)(resources.GetObject("btnDebug.Image")));
            this.btnDebug.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnDebug.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDebug.Name = "btnDebug";
            this.btnDebug.Size = new System.Drawing.Size(114, 37);
            this.btnDebug.Text = "DEGUB INFO";
            this.btnDebug.Click += new System.EventHandler(this.btnDebug_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(183, 672);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1104, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.treeView1);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 40);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(183, 654);
            this.panel2.TabIndex = 8;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Silver;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.pictureBox1);
            this.panel3.Controls.Add(this.lbStruct);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(183, 19);
            this.panel3.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(162, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(19, 17);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // lbStruct
            // 
            this.lbStruct.AutoSize = true;
            this.lbStruct.Location = new System.Drawing.Point(1, 1);
            this.lbStruct.Name = "lbStruct";
            this.lbStruct.Size = new System.Drawing.Size(92, 13);
            this.lbStruct.TabIndex = 0;
            this.lbStruct.Text = "Project Structure";
            // 
            // TfrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1287, 694);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "TfrmMain";
            this.Text = "Garrora Board Designer";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Shown += new System.EventHandler(this.TfrmMain_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private ElectricalDesigner.Controls.Canvas canvas1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnRefresh;
        private System.Windows.Forms.ToolStripButton btnZoomIn;
        private System.Windows.Forms.ToolStripButton btnZoomOut;
        private System.Windows.Forms.ToolStripButton btnNew;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnBez;
        private System.Windows.Forms.ToolStripButton btnVisibleCircuits;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripTextBox tbFind;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton2;
        private System.Windows.Forms.ToolStripMenuItem showPagesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripDropDownButton btnPrint;
        private System.Windows.Forms.ToolStripMenuItem singlePageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem multiPageWIPToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton btnOpenDropDown;
        private System.Windows.Forms.ToolStripMenuItem fromFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromLibraryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromCertificateToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton btnLibrary;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbStruct;
        private System.Windows.Forms.ToolStripButton btnDebug;
        private System.Windows.Forms.ToolStripButton btnProjecTtitle;
    }
}
