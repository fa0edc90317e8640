/*
 * Main window of a board designer. It keeps one current project and shows its model both as a tree
 * and on a canvas. A floating toolbox supplies templates that become supplies, boards or circuits
 * when dropped on the canvas. A project can be loaded from a file, a library row or a certificate.
 * Each load path assigns the project property, which switches the toolbar on, then calls
 * canvas1.SetProject and BuildTree. Saving is routed by OpenMode: certificate mode writes the
 * boards back into the certificate's property map, and library mode writes the serialized project
 * into an auxiliary data row. Board and supply editor windows are tracked in dictionaries keyed by
 * their model object, so each one is open at most once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.DBD;
using Garrora.Data;
using Garrora.Printing;
using ElectricalDesigner.Controls;
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.Project;
using ElectricalDesigner.Printing;
using PrintOptions = ElectricalDesigner.Printing.PrintOptions;
using Garrora.Printing.Serialisation;

namespace ElectricalDesigner
{
    public partial class TfrmMain : TfrmBase
    {
        /// <summary>
        /// Static guard so PreLoad does its setup at most once per process. Later calls return
        /// without doing anything.
        /// </summary>
        static bool hasLoaded = false;
        /// <summary>
        /// Circuit naming template passed to CircuitGenerator.Generate by every preset board in the
        /// constructor.
        /// </summary>
        private static string CircuitFormat = "{Number}/L{Phase}";

        /// <summary>
        /// Call this before any form is created, because
        /// Application.SetCompatibleTextRenderingDefault throws once the first window exists. It
        /// also registers the print entity types with DocumentSerialiser.
        /// </summary>
        public static void PreLoad()
        {
            if (!hasLoaded)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Registered as a delegate, so the serialiser gets a fresh array of these three
                // types each time it asks.
                DocumentSerialiser.GetSerialiserTypes = () =>
                {
                    return new[] {
                    typeof(MainSupplyPrintEntity),
                    typeof(DistributionBoardPrintEntity_Simple),
                    typeof(DistributionBoardPrintEntity)
                };
                };

                hasLoaded = true;
            }
        }


        /// <summary>
        /// Backing field for project. Assign through the property, not here, so updateUI keeps the
        /// toolbar in step.
        /// </summary>
        private Project _p;
        /// <summary>
        /// Created lazily by BtnViewDrawing_Click and reused on later clicks.
        /// </summary>
        private ElectricalDesigner.TfrmDrawing frmDrawing;

        /// <summary>
        /// Every open, import and new-project path assigns through this setter, so the buttons in
        /// updateUI always reflect whether a project is loaded.
        /// </summary>
        private Project project
        {
            get { return _p; }
            set
            {
                _p = value;
                updateUI();
            }
        }

        /// <summary>
        /// Enables each listed control only while a project exists; the designer starts them all
        /// disabled. tbFind_TextChanged and the zoom and print handlers depend on this to never run
        /// without a project.
        /// </summary>
        private void updateUI()
        {
            btnSave.Enabled = _p != null;
            btnPrint.Enabled = _p != null;
            btnRefresh.Enabled = _p != null;
            btnZoomIn.Enabled = _p != null;
            btnZoomOut.Enabled = _p != null;
            btnBez.Enabled = _p != null;
            btnVisibleCircuits.Enabled = _p != null;
            tbFind.Enabled = _p != null;
        }

        /// <summary>
        /// Puts the toolbox at the main form's bottom-right corner before base.OnLoad raises Load.
        /// TfrmMain_Shown positions it again later, using DesktopBounds and margins.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            frmToolbox.Left = this.Right - frmToolbox.Width;
            frmToolbox.Top = this.Bottom - frmToolbox.Height;
            base.OnLoad(e);
        }

        /// <summary>
        /// Cleared only while BuildTree calls ExpandAll, then set back to true straight away.
        /// </summary>
        private bool DisableExpandCollapse = true;

        /// <summary>
        /// Result of GetFromDrop: the dropped type plus the nodes to insert. A three-phase circuit
        /// drop yields three nodes; every other drop yields one.
        /// </summary>
        public class CreationObject
        {
            public Type objectType { get; set; }
            public List<BaseNode> Newitems { get; set; } = new List<BaseNode>();
        }

        /// <summary>
        /// One open editor per board, keyed by the model object, so double-clicking the same board
        /// again activates its existing window. FrmBOard_FormClosed removes the entry.
        /// </summary>
        private Dictionary<DistributionBoard, TfrmDistributionBoard> BoardForms = new Dictionary<DistributionBoard, TfrmDistributionBoard>();
        /// <summary>
        /// Same one-window-per-object rule for supply editors, cleaned up by the same FormClosed
        /// handler.
        /// </summary>
        private Dictionary<MainSupply, TfrmSupply> SupplyForms = new Dictionary<MainSupply, TfrmSupply>();
        /// <summary>
        /// Lives as long as the main form. OnFormClosed sets alowFullCLose on it before closing it.
        /// </summary>
        private TfrmToolBox frmToolbox = new TfrmToolBox();
        /// <summary>
        /// Whether the project tree side panel is expanded; written only through ToggleSidePanel.
        /// </summary>
        private bool _sideVisible = true;
        /// <summary>
        /// Width restored when the side panel reopens. UpdateLoadUI hides the panel during
        /// construction, which overwrites this 200 with the designer width of 183 before it is ever
        /// used.
        /// </summary>
        private int _lastSlideWidth = 200;

        /// <summary>
        /// Tag of the last clicked tree node: the Project for the root, otherwise a model node. The
        /// Mnu* handlers cast it to find where to add things.
        /// </summary>
        public object SelectedNode { get; set; }
        /// <summary>
        /// Fills the toolbox, wires canvas events, adds two numeric up-downs to toolStrip2, applies
        /// the open mode and centres the window. No project is loaded here; TfrmMain_Shown does
        /// that once the window is visible.
        /// </summary>
        public TfrmMain(Program.OpenModeMetaData openMode)
        {
            OpenMode = openMode;
            InitializeComponent();
            OpenMode = openMode;

            // t0 and t1 take no creation callback, so a dropped supply or blank board starts
            // empty. The preset boards below pass a lambda that receives the created node and does
            // nothing unless it is a DistributionBoard.
            ToolboxControl t0 = new ToolboxControl(Properties.Resources.supply, "Supply", typeof(MainSupply));
            ToolboxControl t1 = new ToolboxControl(Properties.Resources.db, "Blank board", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB);
            // Single-phase preset: NoOfPhases is stored as the string "1". The board gets the
            // circuits CircuitGenerator.Generate returns; the first two arguments follow the label
            // (4 ways, 1 phase), and the trailing 1 and 0 are the same for every preset.
            ToolboxControl t2 = new ToolboxControl(Properties.Resources.db, "4 way board (1P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "1";
                    List<Circuit> l = CircuitGenerator.Generate(4, 1, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            // Same as the 4-way preset, with 6 as the generator's first argument.
            ToolboxControl t21 = new ToolboxControl(Properties.Resources.db, "6 way board (1P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "1";
                    List<Circuit> l = CircuitGenerator.Generate(6, 1, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t22 = new ToolboxControl(Properties.Resources.db, "7 way board (1P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "1";
                    List<Circuit> l = CircuitGenerator.Generate(7, 1, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t23 = new ToolboxControl(Properties.Resources.db, "8 way board (1P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "1";
                    List<Circuit> l = CircuitGenerator.Generate(8, 1, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t24 = new ToolboxControl(Properties.Resources.db, "12 way board (1P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "1";
                    List<Circuit> l = CircuitGenerator.Generate(12, 1, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t25 = new ToolboxControl(Properties.Resources.db, "16 way board (1P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "1";
                    List<Circuit> l = CircuitGenerator.Generate(16, 1, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });

            // Three-phase presets pass 3 both as NoOfPhases and as the generator's second
            // argument. How many circuit nodes that yields per way is decided inside
            // CircuitGenerator.
            ToolboxControl t3 = new ToolboxControl(Properties.Resources.db, "4 way board (3P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "3";
                    List<Circuit> l = CircuitGenerator.Generate(4, 3, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t31 = new ToolboxControl(Properties.Resources.db, "6 way board (3P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "3";
                    List<Circuit> l = CircuitGenerator.Generate(6, 3, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t32 = new ToolboxControl(Properties.Resources.db, "7 way board (3P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "3";
                    List<Circuit> l = CircuitGenerator.Generate(7, 3, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t33 = new ToolboxControl(Properties.Resources.db, "8 way board (3P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "3";
                    List<Circuit> l = CircuitGenerator.Generate(8, 3, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t34 = new ToolboxControl(Properties.Resources.db, "12 way board (3P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "3";
                    List<Circuit> l = CircuitGenerator.Generate(12, 3, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            ToolboxControl t35 = new ToolboxControl(Properties.Resources.db, "16 way board (3P)", typeof(DistributionBoard), ToolboxControl.eToolboxItemType.DB, (node) =>
            {
                DistributionBoard db = node as DistributionBoard;
                if (db != null)
                {
                    db.NoOfPhases = "3";
                    List<Circuit> l = CircuitGenerator.Generate(16, 3, 1, CircuitFormat, 0);
                    foreach (var item in l)
                    {
                        db.AddChild(item);
                    }
                }
            });
            // Plain circuit templates carry only their item type. For Circuit3P, GetFromDrop turns
            // one drop into three circuits.
            ToolboxControl t4 = new ToolboxControl(Properties.Resources.circuit, "Single Phase Circuit", typeof(Circuit), ToolboxControl.eToolboxItemType.Circuit1P);
            ToolboxControl t5 = new ToolboxControl(Properties.Resources._3circuit, "3 Phase Circuit", typeof(Circuit), ToolboxControl.eToolboxItemType.Circuit3P);




            // Items are added in this order: supply, blank board, single-phase presets by size,
            // three-phase presets by size, then the two circuit types.
            frmToolbox.AddItem(t0);
            frmToolbox.AddItem(t1);
            frmToolbox.AddItem(t2);
            frmToolbox.AddItem(t21);
            frmToolbox.AddItem(t22);
            frmToolbox.AddItem(t23);
            frmToolbox.AddItem(t24);
            frmToolbox.AddItem(t25);

            frmToolbox.AddItem(t3);
            frmToolbox.AddItem(t31);
            frmToolbox.AddItem(t32);
            frmToolbox.AddItem(t33);
            frmToolbox.AddItem(t34);
            frmToolbox.AddItem(t35);
            frmToolbox.AddItem(t4);
            frmToolbox.AddItem(t5);


            // These canvas events are wired in code. OnAddCircuitsToBoard and OnAddCommentNode are
            // wired in InitializeComponent.
            this.canvas1.OnItemDoubleClick += OnItemDoubleClick;
            this.canvas1.OnItemDropped += Canvas1_OnItemDropped;
            this.canvas1.OnItemClick += Canvas1_OnItemClick;
            // Grid spacing editor. The binding uses OnPropertyChanged, so each change writes
            // straight to canvas1.GridSpacingX and its initial value is read from the canvas (2
            // from the designer). Nup_ValueChanged then repaints, in steps of 0.05.
            NumericUpDown nup = new NumericUpDown() { DecimalPlaces = 2, Increment = .05M };
            nup.DataBindings.Add(new Binding("Value", this.canvas1, "GridSpacingX", false, DataSourceUpdateMode.OnPropertyChanged));
            nup.ValueChanged += Nup_ValueChanged;
            ToolstripNumericUpDown c = new ToolstripNumericUpDown(nup);
            toolStrip2.Items.Add(c);


            // Board width editor. It is not bound, so it starts at 2 regardless of the boards'
            // current widths. A change is applied to every board in the current project and is
            // ignored while no project is loaded.
            NumericUpDown nup1 = new NumericUpDown() { DecimalPlaces = 2, Increment = .05M, Value = 2 };
            nup1.ValueChanged += Nup_boardWidth_ValueChanged;
            ToolstripNumericUpDown c1 = new ToolstripNumericUpDown(nup1);
            toolStrip2.Items.Add(c1);


            // In certificate mode this hides New and Open, and in every mode it collapses the side
            // panel to 19 px.
            UpdateLoadUI();

            // Centres on the screen under the cursor. For example, a 1920 px wide screen at Left 0
            // with a 1300 px form gives 0 + 960 - 650 = 310. The designer sets WindowState to
            // Maximized, so these coordinates are the position the window restores to.
            var screen = Screen.FromPoint(System.Windows.Forms.Cursor.Position);
            this.StartPosition = FormStartPosition.Manual;
            this.Left = screen.Bounds.Left + (screen.Bounds.Width / 2) - (this.Width / 2);
            this.Top = screen.Bounds.Top + (screen.Bounds.Height / 2) - (this.Height / 2);

            // Hidden here, so btnDebug_Click is only reachable if something shows the button
            // again.
            btnDebug.Visible = false;
        }

        /// <summary>
        /// Prompts only when the project is dirty. Yes saves through SaveProject, so the open mode
        /// picks the target, and then the form closes. No closes and discards the changes. Cancel
        /// sets e.Cancel and the form stays open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (project !=null && project.IsDirty)
            {
                var r = MessageBox.Show("Would you like to save your changes before you close?", "Save Changes", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (r == DialogResult.Yes)
                {
                    SaveProject();
                }
                else if (r == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// New and Open are visible only in Library mode, so in other modes the toolbar offers no
        /// way to replace the loaded project.
        /// </summary>
        private void UpdateLoadUI()
        {
            btnOpenDropDown.Visible = OpenMode.OpenMode == Program.eOpenMode.Library;
            btnNew.Visible = OpenMode.OpenMode == Program.eOpenMode.Library;
            ToggleSidePanel = false;
        }


        /// <summary>
        /// GetItemsOfType fills the list through ref with all boards in the model. Each board's
        /// Width becomes the decimal value converted to float (for example, 2.05 becomes 2.05f),
        /// and then the canvas repaints.
        /// </summary>
        private void Nup_boardWidth_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown nup = sender as NumericUpDown;
            if (nup !=null && project != null)
            {
                List<DistributionBoard> boards = new List<DistributionBoard>();
                project.Model.GetItemsOfType<DistributionBoard>(ref boards);

                foreach (var item in boards)
                {
                    item.Width = Convert.ToSingle(nup.Value);
                }
                canvas1.Invalidate();
            }
        }

        /// <summary>
        /// The toolbox gets the flag before Close is called on it, then the base handler runs.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            frmToolbox.alowFullCLose = true;
            frmToolbox.Close();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The bound property has already been written by the binding; this only repaints with the
        /// new spacing.
        /// </summary>
        private void Nup_ValueChanged(object sender, EventArgs e)
        {
            canvas1.Invalidate();

        }

        /// <summary>
        /// Single selection: DeSelectAll clears every node in the project before the clicked node
        /// is marked, and then the canvas repaints.
        /// </summary>
        private void Canvas1_OnItemClick(BaseNode node)
        {
            project.DeSelectAll();
            node.Selected = true;
            canvas1.Invalidate();
        }

        /// <summary>
        /// Holds the mode, the opened row ID and any in-memory certificate map. Open paths rewrite
        /// it (for example, OpenLibrary sets Library and the row ID), and SaveProject reads it to
        /// choose where to save.
        /// </summary>
        private Program.OpenModeMetaData OpenMode
        {
            get; set;
        }

        /// <summary>
        /// For Circuit3P, three circuits are created numbered "#/L1", "#/L2" and "#/L3" (i runs 0
        /// to 2, so i+1 gives the phase). Any other type is built by Activator.CreateInstance,
        /// which needs a public parameterless constructor; `as BaseNode` gives null for a type that
        /// is not a BaseNode.
        /// </summary>
        public CreationObject GetFromDrop(Type dropedNode, ToolboxControl.eToolboxItemType type)
        {
            CreationObject o = new CreationObject()
            {
                objectType = dropedNode
            };

            if (type == ToolboxControl.eToolboxItemType.Circuit3P)
            {
                for (int i = 0; i < 3; i++)
                {
                    Circuit item = new Circuit();
                    item.Number = "#/L" + (i+1).ToString();
                    o.Newitems.Add(item);
                }
            }
            else
            {
                o.Newitems.Add(Activator.CreateInstance(dropedNode) as BaseNode);
            }
            return o;
        }

        private void Canvas1_OnItemDropped(Type droppedNodeType, BaseNode target, Core.DragDrop.DragDropInfo ddInfo)
        {
            // Drops are ignored entirely until a project exists.
            if (project == null)
            {
                return;
            }

            CreationObject item = this.GetFromDrop(droppedNodeType, ddInfo.TypeOptions);

            if (target is Circuit && droppedNodeType== typeof(Circuit))
            {
                var p = target.Parent;
            }

            //lets deal with fuses
            if (droppedNodeType == typeof(Fuse))
            {
                // A fuse drop always creates exactly one node, so only the first entry is used.
                var node = item.Newitems[0];

                // The fuse is spliced between the target and its parent. The target is replaced in
                // its parent's children, or in ProjectSupplies when it is top-level, and then
                // becomes the fuse's child. For example, with Supply→Board, dropping on Board
                // gives Supply→Fuse→Board. With no target the fuse is attached nowhere, and the
                // tree is still rebuilt.
                if (target !=null)
                {
                    if (target.Parent == null)
                    {
                        project.Model.ProjectSupplies.Remove(target);
                        project.Model.ProjectSupplies.Add(node);
                    }
                    else
                    {
                        target.Parent.Children.Remove(target);
                        target.Parent.AddChild(node);
                    }
                    node.AddChild(target);
                }
                this.BuildTree(project);
                return;
            }

            // With a target, each new node is added only if the target accepts the dropped type.
            // With no target, only a MainSupply is added, to ProjectSupplies. The board naming
            // below runs for each new board whether or not it was attached.
            foreach (var newItem in item.Newitems)
            {
                if (target!=null)
                {
                    // The check is made on droppedNodeType, so all three circuits of a three-phase
                    // drop are accepted or rejected together.
                    if (target.CanAcceptChild(droppedNodeType))
                    {
                        // Dropping a circuit on a circuit adds it to that circuit's parent, making
                        // it a sibling rather than a child.
                        if (target is Circuit && newItem is Circuit)
                        {
                            target.Parent.AddChild(newItem);
                        }
                        else
                        {
                            target.AddChild(newItem);
                        }
                    }
                }
                else
                {
                    if (project !=null)
                    {
                        if (newItem is MainSupply)
                        {
                            project.Model.ProjectSupplies.Add(newItem as MainSupply);
                        }
                    }
                }
                if (droppedNodeType == typeof(DistributionBoard))
                {
                    DistributionBoard db = (DistributionBoard)newItem;
                    // BoardCount is read after the board was attached and formatted into
                    // Program.DEFAULT_BORAD_NAME for the default designation.
                    int c = project.Model.BoardCount();
                    db.Designation = string.Format(Program.DEFAULT_BORAD_NAME, c);


                    // The template callback runs after naming and attaching, so preset boards get
                    // their circuits while they are already in the model.
                    if (ddInfo.OnCreate != null)
                    {
                        ddInfo.OnCreate.Invoke(db);
                    }
                }
            }


            // Every drop ends with a full rebuild; BuildTree also repaints the canvas.
            this.BuildTree(project);
        }

        /// <summary>
        /// Rebuilds the whole tree from the model on each call; it is never updated incrementally.
        /// The root node is tagged with the Project and captioned "Project " plus the title.
        /// BeginUpdate and EndUpdate are paired through try/finally, so tree drawing resumes even
        /// if BuildNode throws.
        /// </summary>
        private void BuildTree(Project p)
        {
            if (p == null)
            {
                return;
            }
            // Repaint is requested first, so a caller that only changed the model still sees the
            // canvas refresh.
            canvas1.Invalidate();
            try
            {
                treeView1.BeginUpdate();
                treeView1.Nodes.Clear();

                TreeNode root = new TreeNode()
                {
                    Text = "Project " + p.Title,
                    Tag = p
                };


                foreach (var item in p.Model.ProjectSupplies)
                {
                    BuildNode(item, root);
                }

                treeView1.Nodes.Add(root);
                // The flag is cleared only for the length of ExpandAll, which opens every level of
                // the new tree.
                DisableExpandCollapse = false;
                root.ExpandAll();
                DisableExpandCollapse = true;
            }
            finally
            {
                treeView1.EndUpdate();
            }

        }

        /// <summary>
        /// Depth-first recursion that mirrors node.Children under each tree node. Image indexes
        /// follow imageList1: 1 for boards, 2 for circuits, 3 for supplies, and 0 for anything
        /// else. The last branch leaves SelectedImageIndex unset, so the tree's own
        /// SelectedImageIndex of 0 applies.
        /// </summary>
        private void BuildNode(BaseNode node, TreeNode parent)
        {
            TreeNode n = new TreeNode()
            {
                Text = node.DisplayText,
                Tag = node
            };

            if (node is DistributionBoard)
            {
                n.ImageIndex = 1;
                n.SelectedImageIndex = 1;
            }
            else if (node is Circuit)
            {
                n.ImageIndex = 2;
                n.SelectedImageIndex = 2;
            }
            else if (node is MainSupply)
            {
                n.ImageIndex = 3;
                n.SelectedImageIndex = 3;
            }
            else
            {
                n.ImageIndex = 0;
            }

            parent.Nodes.Add(n);
            foreach (var item in node.Children)
            {
                BuildNode(item, n);
            }
        }

        private void TreeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Stores the model object, not the TreeNode, so menu handlers can type-test it
            // directly.
            SelectedNode = e.Node.Tag;
        }

        private void MnuMainSupply_Click(object sender, EventArgs e)
        {
            // A supply can be added only when the root node, whose Tag is the Project, is
            // selected.
            Project p = SelectedNode as Project;
            if (p !=null)
            {
                p.Model.ProjectSupplies.Add(new MainSupply());
                BuildTree(p);
            }
        }

        private void MnuDBoard_Click(object sender, EventArgs e)
        {
            // A new board goes under a selected supply, or else under a selected circuit; the
            // supply check returns first.
            MainSupply b = SelectedNode as MainSupply;
            if (b !=null)
            {
                b.AddChild(new DistributionBoard());
                BuildTree(this.project);
                return;
            }

            Circuit c = SelectedNode as Circuit;
            if (c != null)
            {
                c.AddChild(new DistributionBoard());
                BuildTree(this.project);
                
            }


        }

        private void MnuSingleCircuit_Click(object sender, EventArgs e)
        {
            // A blank circuit can be added only under a selected board.
            DistributionBoard b = SelectedNode as DistributionBoard;
            if (b !=null)
            {
                b.AddChild(new Circuit());
                BuildTree(this.project);
            }
        }

        private void MnuCircuitWizard_Click(object sender, EventArgs e)
        {
            // Opens the wizard with no board. FrmCircuitWizard_OnGenerateCircuits drops the result
            // unless the wizard reports a board.
            using (TfrmCircuitWizard frm = new TfrmCircuitWizard(null))
            {
                frm.OnGenerateCircuits += FrmCircuitWizard_OnGenerateCircuits;
                frm.ShowDialog();
            }
        }

        private void FrmCircuitWizard_OnGenerateCircuits(List<Circuit> NewCircuits, DistributionBoard board)
        {
            if (board !=null)
            {
                // ConvertAll upcasts each circuit so the list matches the BaseNode list
                // AddChildren takes, and then the tree is rebuilt.
                board.AddChildren(NewCircuits.ConvertAll(o => o as BaseNode));
                this.BuildTree(this.project);
            }
        }

        /// <summary>
        /// Tree double-click opens editors for boards and supplies only. Circuits and the root do
        /// nothing here, unlike a canvas double-click in OnItemDoubleClick.
        /// </summary>
        private void TreeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {

            DistributionBoard db = e.Node.Tag as DistributionBoard;
            if (db != null)
            {
                ActivateOrCreateDBBoardWindow(db);
                return;
            }

            MainSupply ms = e.Node.Tag as MainSupply;
            if (ms != null)
            {
                ActivateOrCreateSupplydWindow(ms);

            }
        }

        /// <summary>
        /// Opens or reuses the board's editor and then selects circuit c in it. A new window is
        /// shown before SelectCircuit is called and is registered in BoardForms afterwards.
        /// </summary>
        private void ActivateOrCreateDBBoardWindow(DistributionBoard board, Circuit c)
        {
            if (BoardForms.ContainsKey(board))
            {
                var f = BoardForms[board];
                f.Activate();
                f.SelectCircuit(c);
            }
            else
            {
                TfrmDistributionBoard frmBOard = new TfrmDistributionBoard(board, this.project);

                frmBOard.FormClosed += FrmBOard_FormClosed;
                frmBOard.Show();
                frmBOard.SelectCircuit(c);
                BoardForms.Add(board, frmBOard);
            }
        }

        /// <summary>
        /// Opens or activates the board editor. Owner is set to this form, so the editor stays
        /// above it and is minimized and closed along with it.
        /// </summary>
        private void ActivateOrCreateDBBoardWindow(DistributionBoard board)
        {
            if (BoardForms.ContainsKey(board))
            {
                BoardForms[board].Activate();
            }
            else
            {
                TfrmDistributionBoard frmBOard = new TfrmDistributionBoard(board, this.project);
                frmBOard.FormClosed += FrmBOard_FormClosed;
                frmBOard.Owner = this;
                frmBOard.Show();
                BoardForms.Add(board, frmBOard);
            }
        }

        /// <summary>
        /// Same reuse rule for supplies. Its FormClosed also goes to FrmBOard_FormClosed, which
        /// tells the two form types apart by sender.
        /// </summary>
        private void ActivateOrCreateSupplydWindow(MainSupply supply)
        {
            if (SupplyForms.ContainsKey(supply))
            {
                SupplyForms[supply].Activate();
            }
            else
            {
                TfrmSupply frmSupply = new TfrmSupply(supply);
                frmSupply.FormClosed += FrmBOard_FormClosed;
                frmSupply.Show();
                SupplyForms.Add(supply, frmSupply);
            }
        }

        /// <summary>
        /// Removes the closed window's dictionary entry, using the same Board or Supply object it
        /// was registered under, and unsubscribes the handler. The ContainsKey checks make a
        /// repeated close harmless. The tree is rebuilt so edits made in the editor show in the
        /// node captions.
        /// </summary>
        private void FrmBOard_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (sender is TfrmDistributionBoard)
            {
                TfrmDistributionBoard b = sender as TfrmDistributionBoard;

                if (b != null)
                {
                    if (BoardForms.ContainsKey(b.Board))
                    {
                        BoardForms.Remove(b.Board);
                    }
                    b.FormClosed -= FrmBOard_FormClosed;
                }
            }
            else if (sender is TfrmSupply)
            {
                TfrmSupply s = sender as TfrmSupply;

                if (s !=null)
                {
                    if (SupplyForms.ContainsKey(s.Supply))
                    {
                        SupplyForms.Remove(s.Supply);
                    }
                    s.FormClosed -= FrmBOard_FormClosed;
                }
            }
            this.BuildTree(this.project);
        }

        private void SaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SaveProject();
        }

        /// <summary>
        /// The extension check is case-insensitive through ToLower, so "Board.EDPJ" is written by
        /// SaveJson. Any other name is written by Save.
        /// </summary>
        public void Export()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = Project.FileFilter;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.FileName.ToLower().EndsWith(".edpj"))
                    {
                        project.SaveJson(dlg.FileName);
                    }
                    else
                    {
                        project.Save(dlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Certificate mode saves back into the certificate identified by OpeningID. Every other
        /// mode goes to SaveTemaplte, which acts only in Library mode, so other modes save nothing
        /// here.
        /// </summary>
        private void SaveProject()
        {
            if (OpenMode.OpenMode == Program.eOpenMode.Certificate)
            {
                SaveCertificate(OpenMode.OpeningID);
            }
            else
            {
                SaveTemaplte();
            }

        }

        private void SaveTemaplte()
        {
            // OpeningID above 0 reloads the existing row to update it; 0 or below starts a new
            // row, which needs Add before Update. Setting OpeningID to d.ID afterwards makes the
            // next save update this row instead of adding another.
            if (OpenMode.OpenMode == Program.eOpenMode.Library)
            {
                TAuxiliaryData d = null;
                bool isnew = false;
                if (OpenMode.OpeningID > 0)
                {
                    d = new TAuxiliaryData(OpenMode.OpeningID, TBase.eReadOptions.Archived);
                }
                else
                {
                    d = new TAuxiliaryData();
                    isnew = true;
                }

                // With a blank title the user is told and shown the project properties dialog. The
                // save then continues with whatever title the dialog left.
                if (string.IsNullOrWhiteSpace(project.Title))
                {
                    MessageBox.Show("Please enter a project title before saving", "Title", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    TfrmProject frm = new TfrmProject(project);
                    frm.ShowDialog();
                }


                // Save() returns bytes that are stored as UTF-8 text; OpenLibrary reverses this
                // with GetBytes. Description stores the title, which OpenLibrary restores as the
                // project title on reopen.
                d.Data = Encoding.UTF8.GetString(project.Save());
                d.Description = project.Title;
                d.DataType = TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner;
                if (isnew)
                {
                    d.Add();
                }
                d.Update();
                OpenMode.OpeningID = d.ID;
                MessageBox.Show("Project has been saved", "Save", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        private void SaveCertificate(int id)
        {
            // If a certificate map is already held in memory, the "DistributionBoards" rows are
            // rebuilt by SaveToMap, starting from the existing rows, and written into that map.
            // Only the in-memory map changes on this path.
            if (OpenMode.CertificateMap !=null)
            {
                GarroraProperty p = OpenMode.CertificateMap.FindProperty("DistributionBoards");
                List<GarroraListRow> ValueList = project.SaveToMap(OpenMode.OriginalCertificate, p.Value as List<GarroraListRow>);
                p.setValue(ValueList);
            }
            else
            {
                // Otherwise the stored certificate is locked, its JSON is parsed, and the
                // "DistributionBoards" property is replaced with rows built fresh (null existing
                // rows). The map is then serialized back. A lock exception shows the lock message,
                // and Update runs in the finally block whether or not the JSON was changed.
                TCertificateData d = new TCertificateData(id, TBase.eReadOptions.Archived);

                try
                {

                    if (d.Lock(true))
                    {
                        PropertyMap m = PropertyMap.DeserializePropertyMap(d.CertificateJson);

                        GarroraProperty p = m.FindProperty("DistributionBoards");

                        List<GarroraListRow> ValueList = project.SaveToMap(OpenMode.OriginalCertificate, null);
                        p.setValue(ValueList);

                        string json = PropertyMap.SerializeMap(m);
                        d.CertificateJson = json;
                    }
                }
                catch (global::Core.Exceptions.GarroraLockException e)
                {
                    Garrora.Utils.LockMessage(d, new TLockErrorArgs(e));
                }
                finally
                {
                    d.Update();
                }
            }
            
            
        }

        private void OpenCertificate()
        {
            // Init loads the certificate list before the dialog is shown. Only OK opens the chosen
            // ID.
            using (TfrmCertificateList frm = new TfrmCertificateList())
            {
                frm.Init();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    int id = frm.SelectedCertID;
                    OpenCertificate(id);
                }
            }
        }

        /// <summary>
        /// Passed to ProjectModel.LoadFromJson as the callback for picking the main board. It
        /// returns null when the dialog is not confirmed.
        /// </summary>
        private DistributionBoard MainBoardChooser(List<DistributionBoard> boards)
        {
            TfrmBoardChooser frm = new TfrmBoardChooser(boards);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                return frm.SelectedBoard;
            }
            return null;
        }

        private void OpenCertificate(int id)
        {
            // Uses the in-memory certificate map when there is one; the certificate row is read
            // only for its address and ID.
            if (OpenMode.CertificateMap !=null)
            {
                TCertificateData d = new TCertificateData(id, TBase.eReadOptions.Archived);
                JSystem jsys = new JSystem();
                jsys.LoadFromMap(OpenMode.CertificateMap);
                // The project is assigned first so the setter enables the toolbar, and Model is
                // filled in afterwards. The title is the installation address on one line, or null
                // when there is no address, because of the ?. operator.
                project = new Project();
                project.Title = d.InstallationAdddress?.AddressOneLine;

                project.Model = ProjectModel.LoadFromJson(jsys, project, MainBoardChooser);
                
                canvas1.SetProject(project);
                this.BuildTree(project);

                OpenMode.OpeningID = d.ID;
                // The mode is forced to Certificate, so a ConstructFromCert start also saves
                // through SaveCertificate afterwards.
                OpenMode.OpenMode = Program.eOpenMode.Certificate;
                return;
            }



            // Without a map, the certificate's stored JSON is parsed and converted the same way as
            // above.
            TCertificateData d2 = new TCertificateData(id, TBase.eReadOptions.Archived);
            PropertyMap m = PropertyMap.DeserializePropertyMap(d2.CertificateJson);

            JSystem jsys2 = new JSystem();


            jsys2.LoadFromMap(m);

            project = new Project();
            project.Title = d2.InstallationAdddress?.AddressOneLine;

            project.Model = ProjectModel.LoadFromJson(jsys2, project, MainBoardChooser);
            
            canvas1.SetProject(project);
            this.BuildTree(project);

            OpenMode.OpeningID = d2.ID;
            OpenMode.OpenMode = Program.eOpenMode.Certificate;

        }

        /// <summary>
        /// The dialog's selected row ID is passed to OpenLibrary only when the user confirms.
        /// </summary>
        private void OpenLibarary()
        {
            TfrmOpenLibraryItem frm = new TfrmOpenLibraryItem();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                OpenLibrary(frm.SelectAuxData.ID);
            }
        }

        /// <summary>
        /// The wait cursor is reset in finally, even if loading throws. A positive id loads that
        /// row; anything else falls back to the picker dialog.
        /// </summary>
        private void OpenLibrary(int id)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                
                
                
                if (id > 0)
                {
                    TAuxiliaryData d = new TAuxiliaryData(id, TBase.eReadOptions.Archived);

                    // Rows holding a certificate map are converted like a certificate. Any other
                    // row is read as serialized project bytes. Either way, a later save rewrites
                    // the row as DistributionBoardElectricalDesigner data holding project bytes.
                    if (d.DataType == TAuxiliaryData.eAuxiliaryDataType.CertificateMap)
                    {
                        PropertyMap m = PropertyMap.DeserializePropertyMap(d.Data);

                        JSystem jsys = new JSystem();


                        jsys.LoadFromMap(m);

                        project = new Project();
                        project.Title = d.Description;

                        project.Model = ProjectModel.LoadFromJson(jsys, project, MainBoardChooser);

                        canvas1.SetProject(project);
                        this.BuildTree(project);
                    }
                    else
                    {
                        project = Project.Load(Encoding.UTF8.GetBytes(d.Data));
                        project.Title = d.Description;
                        canvas1.SetProject(project);
                        this.BuildTree(project);
                    }

                    // The mode becomes Library and OpeningID becomes the row ID, so SaveTemaplte
                    // updates this same row.
                    OpenMode.OpeningID = d.ID;
                    OpenMode.OpenMode = Program.eOpenMode.Library;
                }
                else
                {
                    OpenLibarary();
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            
        }

        /// <summary>
        /// Uses the same ".edpj" rule as Export. OpenMode is left unchanged, so a later save goes
        /// to whichever library row or certificate the mode already points at.
        /// </summary>
        private void OpenProject()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = Project.FileFilter;


                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.FileName.ToLower().EndsWith(".edpj"))
                    {
                        project = Project.LoadJson(dlg.FileName);
                    }
                    else
                    {
                        project = Project.Load(dlg.FileName);
                    }


                    canvas1.SetProject(project);
                    this.BuildTree(project);
                }
            }
        }

        private void BtnViewDrawing_Click(object sender, EventArgs e)
        {
            // Created once with this form as MDI parent and then reused. Its double-clicks go to
            // OnItemDoubleClick, just like canvas double-clicks.
            if (frmDrawing == null)
            {
                frmDrawing = new TfrmDrawing(this.OnItemDoubleClick);
                frmDrawing.MdiParent = this;
            }
            frmDrawing.Show();
            frmDrawing.Activate();
            // The drawing is refreshed from the current project each time the window is shown.
            frmDrawing.UpdateDrawing(project);
        }

        /// <summary>
        /// Node types are tested in order: board, supply, circuit, comment. A circuit is marked
        /// selected and opens its parent board's editor with that circuit selected. A comment is
        /// edited in the notes dialog, and its text changes only when the user presses OK.
        /// </summary>
        private void OnItemDoubleClick(BaseNode node)
        {
            DistributionBoard db = node as DistributionBoard;
            if (db != null)
            {
                ActivateOrCreateDBBoardWindow(db);
                return;
            }

            MainSupply ms = node as MainSupply;
            if (ms != null)
            {
                ActivateOrCreateSupplydWindow(ms);
                return;
            }

            Circuit c = node as Circuit;
            if (c != null)
            {
                c.Selected = true;
                canvas1.Invalidate();
                ActivateOrCreateDBBoardWindow(c.Parent as DistributionBoard, c);
                return;
            }

            DrawingComment dc = node as DrawingComment;
            if (dc !=null)
            {
                using (TfrmUserNotes frm = new TfrmUserNotes(dc.Text))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        dc.Text = frm.Notes;
                        canvas1.Invalidate();
                    }
                }
            }
        }

        private void TreeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {

        }

        private void TreeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {

        }

        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            // Only repaints the canvas; the model is not reloaded.
            canvas1.Invalidate();
        }

        private void BtnZoomIn_Click(object sender, EventArgs e)
        {
            canvas1.ZoomIn();
        }

        private void BtnZoomOut_Click(object sender, EventArgs e)
        {
            canvas1.ZoomOut();
        }

        private void ProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateProject();
        }

        private void ToolStripButton1_Click(object sender, EventArgs e)
        {
            CreateProject();
        }

        /// <summary>
        /// Yes saves before the new project replaces the current one. No discards the changes.
        /// Cancel keeps the current project. The new project is a new library item: its first save
        /// adds a row.
        /// </summary>
        private void CreateProject()
        {
            // Set only by Cancel. Yes and No both go on to replace the project.
            bool cancel = false;
            if (project != null && project.IsDirty)
            {
                var r = MessageBox.Show("Would you like to save the current project?", "Save", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (r == DialogResult.Yes)
                {
                    SaveProject();
                }
                else if (r == DialogResult.Cancel)
                {
                    cancel = true;
                }
            }

            if (!cancel)
            {
                this.project = new Project();
                OpenMode.OpeningID = 0;
                OpenMode.OpenMode = Program.eOpenMode.Library;

                // The property setter has already re-enabled the toolbar. SetProject and BuildTree
                // then show the empty model.
                canvas1.SetProject(project);
                this.BuildTree(project);
            }
        }

        private void ToolStripButton2_Click(object sender, EventArgs e)
        {
        }

        private void ToolStripButton3_Click(object sender, EventArgs e)
        {
            // Save button: routed through SaveProject, so the open mode decides where the data
            // goes.
            SaveProject();
        }

        /// <summary>
        /// Imports a certificate property map from a JSON file, converting it as OpenCertificate
        /// does, but it sets no title and leaves OpenMode unchanged.
        /// </summary>
        private void importToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Json File (*.json)|*.json";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    PropertyMap m = PropertyMap.DeserializePropertyMap(File.ReadAllText(dlg.FileName));

                    JSystem jsys = new JSystem();


                    jsys.LoadFromMap(m);

                    project = new Project();
                    
                    project.Model = ProjectModel.LoadFromJson(jsys, project, MainBoardChooser);

                    canvas1.SetProject(project);
                    this.BuildTree(project);
                }
            }
        }

        private void btnBez_Click(object sender, EventArgs e)
        {
            // Toggles the cable style, and the button's check mark mirrors the canvas value.
            canvas1.UseBezier = !canvas1.UseBezier;
            this.btnBez.Checked = canvas1.UseBezier;
            canvas1.Invalidate();
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {

        }

        private void btnVisibleCircuits_Click(object sender, EventArgs e)
        {
            // Toggles hiding of the circuits the Canvas treats as non-supplying; the button's
            // check mark mirrors the canvas value.
            canvas1.HideNoSupplyingCircuits = !canvas1.HideNoSupplyingCircuits;
            this.btnVisibleCircuits.Checked = canvas1.HideNoSupplyingCircuits;
            canvas1.Invalidate();
        }

        private void openFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenProject();
        }

        private void openFromLibraryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenLibarary();
        }

        /// <summary>
        /// Fixed grid spacing presets of 1.3, 2, 2.5 and 3. The medium preset of 2 equals the
        /// designer default.
        /// </summary>
        private void mnuSmall_Click(object sender, EventArgs e)
        {
            canvas1.GridSpacingX = 1.3F;
            canvas1.Invalidate();
        }

        private void mnuMedium_Click(object sender, EventArgs e)
        {
            canvas1.GridSpacingX = 2F;
            canvas1.Invalidate();
        }

        private void mnuLarge_Click(object sender, EventArgs e)
        {
            canvas1.GridSpacingX = 2.5F;
            canvas1.Invalidate();
        }

        private void mnuXLarge_Click(object sender, EventArgs e)
        {
            canvas1.GridSpacingX = 3F;
            canvas1.Invalidate();
        }

        /// <summary>
        /// Selection is cleared on every text change, and Find then marks the matches, so empty
        /// text leaves nothing selected. tbFind is enabled only while a project exists, per
        /// updateUI.
        /// </summary>
        private void tbFind_TextChanged(object sender, EventArgs e)
        {
            project.DeSelectAll();
            if (this.tbFind.Text.Length > 0)
            {
                project.Find(this.tbFind.Text);
            }
            canvas1.Invalidate();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // Setting the text to "" raises TextChanged, which clears the search selection.
            this.tbFind.Text = "";
        }

        private void deviceLibraryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The device library is saved only when the dialog closes with OK.
            using (TfrmDeviceLibrary dlg = new TfrmDeviceLibrary())
            {
                dlg.Init();
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.Save();
                }
            }
        }

        private void showPagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles page boundary drawing, with the menu check mirroring the canvas value.
            canvas1.ShowPageBoundries = !canvas1.ShowPageBoundries;
            this.showPagesToolStripMenuItem.Checked = canvas1.ShowPageBoundries;
            canvas1.Invalidate();
        }


        private void singlePageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Printing the current view passes the canvas display mode and title setting, so the
            // printout matches what is on screen.
            PrintDocumentBuilder printer = new PrintDocumentBuilder();
            printer.Print(project, new PrintOptions()
            {
                DrawMode = canvas1.DisplayMode,
                PrintProjectTitle = canvas1.ShowProjectTitle
            });
        }

        private void multiPageWIPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintDocumentBuilder printer = new PrintDocumentBuilder();
            // Only SinglePage is set; every other option keeps its PrintOptions default.
            printer.Print(project, new PrintOptions()
            {
                SinglePage = false
            });
        }

        private void openFromCertificateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenCertificate();
        }

        private void fromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenProject();
        }

        private void fromLibraryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenLibarary();
        }

        private void fromCertificateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenCertificate();
        }

        private void toolStripButton3_Click_2(object sender, EventArgs e)
        {
            // Switching to Simplified also turns Bezier cables off. Switching back to FlowLayout
            // leaves UseBezier off until btnBez is clicked.
            if (canvas1.DisplayMode == Canvas.eDisplayMode.FlowLayout)
            {
                canvas1.DisplayMode = Canvas.eDisplayMode.Simplified;
                canvas1.UseBezier = false;
            }
            else
            {
                canvas1.DisplayMode = Canvas.eDisplayMode.FlowLayout;
            }

            canvas1.Invalidate();
        }

        private void TfrmMain_Shown(object sender, EventArgs e)
        {
            // Loading runs once the window is visible, so the board chooser and lock dialogs
            // appear over a shown main window. ConstructFromCert loads the same way as
            // Certificate.
            if (OpenMode.OpenMode == Program.eOpenMode.Certificate || OpenMode.OpenMode == Program.eOpenMode.ConstructFromCert)
            {
                OpenCertificate(OpenMode.OpeningID);
            }
            else if (OpenMode.OpenMode == Program.eOpenMode.Library)
            {
                OpenLibrary(OpenMode.OpeningID);
            }

            frmToolbox.StartPosition = FormStartPosition.Manual;
            // The toolbox sits 30 px in from the right edge, above the status strip. For example,
            // a DesktopBounds.Right of 1920 with a 200 px toolbox gives x = 1690.
            frmToolbox.DesktopLocation = new Point(DesktopBounds.Right - (frmToolbox.Width + 30), DesktopBounds.Bottom - (frmToolbox.Height + statusStrip1.Height));
            frmToolbox.Show();
        }



        private void btnLibrary_Click(object sender, EventArgs e)
        {
            using (TfrmDeviceLibrary dlg = new TfrmDeviceLibrary())
            {
                dlg.Init();
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.Save();
                }
            }
        }

        private void toolStripButton2_Click_1(object sender, EventArgs e)
        {
            // Opens the project properties. The canvas repaints afterwards because the title can
            // be drawn on it.
            if (project != null)
            {
                using (TfrmProject frm = new TfrmProject(project))
                {
                    frm.ShowDialog();
                    canvas1.Invalidate();
                }
            }
        }

        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            if (frmToolbox != null)
            {
                // Hides or shows the same toolbox instance, so its items and position are kept.
                if (frmToolbox.Visible)
                {
                    frmToolbox.Hide();
                }
                else
                {
                    frmToolbox.Show();
                }
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // The header picture toggles the side panel through the property, which also resizes
            // the panel.
            this.ToggleSidePanel = !ToggleSidePanel;
        }

        public bool ToggleSidePanel
        {
            get
            {
                return _sideVisible;
            }
            // Every assignment reapplies the panel layout through ToogleSideUI, even when the
            // value does not change.
            set
            {
                _sideVisible = value;
                ToogleSideUI();
            }
        }

        /// <summary>
        /// When hiding, the current width is saved first and the panel shrinks to 19 px, leaving
        /// only the header with its toggle picture. When showing, the saved width is restored: for
        /// example, drag to 250, hide (width 19), show (width 250).
        /// </summary>
        private void ToogleSideUI()
        {
            if (!_sideVisible)
            {
                _lastSlideWidth = panel2.Width;
            }
            lbStruct.Visible = _sideVisible;
            treeView1.Visible = _sideVisible;

            int nw = _sideVisible ? _lastSlideWidth : 19;

            panel2.Width = nw;
        }

        /// <summary>
        /// Returns the entered notes when the user presses OK and an empty string otherwise; the
        /// canvas decides what to do with the result.
        /// </summary>
        private string canvas1_OnAddCommentNode(BaseNode attachTo)
        {
            using (TfrmUserNotes frm = new TfrmUserNotes(string.Empty))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    return frm.Notes;
                }
            }
            return string.Empty;
        }

        private void canvas1_OnAddCircuitsToBoard(DistributionBoard board)
        {
            // Unlike the menu wizard, this passes the target board, so
            // FrmCircuitWizard_OnGenerateCircuits can add the generated circuits.
            using (TfrmCircuitWizard frm = new TfrmCircuitWizard(board))
            {
                frm.OnGenerateCircuits += FrmCircuitWizard_OnGenerateCircuits;
                frm.ShowDialog();
            }
        }

        private void btnDebug_Click(object sender, EventArgs e)
        {
            // Toggles canvas debug drawing; the button itself is hidden by the constructor.
            canvas1.ShowDebugInfo = !canvas1.ShowDebugInfo;
            canvas1.Invalidate();
        }

        private void btnProjecTtitle_Click(object sender, EventArgs e)
        {
            // Toggles the project title on the canvas, which singlePageToolStripMenuItem_Click
            // also passes on to printing.
            canvas1.ShowProjectTitle = !canvas1.ShowProjectTitle;
            canvas1.Invalidate();
        }
    }
}
