/*
 * Holds the designer's small editing windows. The board and supply editors change the objects they
 * are given directly through PropertyGrids, with no copy to undo. In the board editor, selecting a
 * circuit in the middle list shows that circuit in the right-hand grid. TfrmProject, TfrmUserNotes
 * and TfrmBoardChooser are dialogs whose result is read or applied when they close. TfrmDrawing
 * wraps a canvas that the caller refreshes through UpdateDrawing.
 */
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.Project;
using System;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    /// <summary>
    /// Editor of one distribution board: its details on the left, its circuits on the right.
    /// </summary>
    public class TfrmDistributionBoard : TfrmBase
    {
        private readonly PropertyGrid pgBoard = new PropertyGrid() { Dock = DockStyle.Left, Width = 300 };
        private readonly ListBox lbCircuits = new ListBox() { Dock = DockStyle.Fill };
        private readonly PropertyGrid pgCircuit = new PropertyGrid() { Dock = DockStyle.Right, Width = 300 };

        public DistributionBoard Board { get; private set; }
        public Project Project { get; private set; }

        public TfrmDistributionBoard(DistributionBoard board, Project project)
        {
            Board = board;
            Project = project;
            this.Text = "Distribution Board " + board.Designation;
            this.ClientSize = new System.Drawing.Size(900, 450);
            // The Fill list is added before the docked grids, so the grids take their sides first
            // and the list fills the middle.
            this.Controls.Add(lbCircuits);
            this.Controls.Add(pgCircuit);
            this.Controls.Add(pgBoard);
            pgBoard.SelectedObject = board;
            // The title is rebuilt after any board property change, because the designation may
            // have been the value that changed.
            pgBoard.PropertyValueChanged += (s, e) => this.Text = "Distribution Board " + board.Designation;
            lbCircuits.DisplayMember = "DisplayText";
            // The list holds the board's child objects themselves, shown through their
            // DisplayText, so the circuit grid edits those same objects.
            foreach (var item in board.Children)
            {
                lbCircuits.Items.Add(item);
            }
            lbCircuits.SelectedIndexChanged += (s, e) => pgCircuit.SelectedObject = lbCircuits.SelectedItem;
            // Putting the selected item back at its own index makes the list read DisplayText
            // again, so the text of the edited circuit updates.
            pgCircuit.PropertyValueChanged += (s, e) => lbCircuits.Items[lbCircuits.SelectedIndex] = lbCircuits.SelectedItem;
        }

        /// <summary>
        /// Selecting the circuit raises SelectedIndexChanged, which loads it into the circuit grid.
        /// A null circuit leaves the selection as it is.
        /// </summary>
        public void SelectCircuit(Circuit circuit)
        {
            if (circuit != null)
            {
                lbCircuits.SelectedItem = circuit;
            }
        }
    }

    /// <summary>
    /// Editor of a main supply.
    /// </summary>
    public class TfrmSupply : TfrmBase
    {
        public MainSupply Supply { get; private set; }

        public TfrmSupply(MainSupply supply)
        {
            Supply = supply;
            this.Text = "Supply";
            this.ClientSize = new System.Drawing.Size(350, 400);
            // The grid writes changes into the supply as they are made; there is no OK or Cancel.
            this.Controls.Add(new PropertyGrid() { Dock = DockStyle.Fill, SelectedObject = supply });
        }
    }

    /// <summary>
    /// Project properties: its title.
    /// </summary>
    public class TfrmProject : TfrmBase
    {
        public TfrmProject(Project project)
        {
            this.Text = "Project";
            this.ClientSize = new System.Drawing.Size(360, 90);
            this.StartPosition = FormStartPosition.CenterParent;
            Label l = new Label() { Text = "Title", Left = 10, Top = 14, Width = 50 };
            TextBox tb = new TextBox() { Left = 65, Top = 10, Width = 280, Text = project.Title };
            Button ok = new Button() { Text = "OK", Left = 270, Top = 50, DialogResult = DialogResult.OK };
            // The title is copied only when OK is clicked, or when Enter is pressed through
            // AcceptButton. Closing the window any other way leaves it unchanged.
            ok.Click += (s, e) => project.Title = tb.Text;
            this.Controls.AddRange(new Control[] { l, tb, ok });
            this.AcceptButton = ok;
        }
    }

    /// <summary>
    /// Text of a free text note.
    /// </summary>
    public class TfrmUserNotes : TfrmBase
    {
        private readonly TextBox tbNotes = new TextBox() { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        /// <summary>
        /// Reads the box's current text, so the caller checks for an OK result before using it.
        /// </summary>
        public string Notes { get { return tbNotes.Text; } }

        public TfrmUserNotes(string notes)
        {
            this.Text = "Notes";
            this.ClientSize = new System.Drawing.Size(360, 220);
            this.StartPosition = FormStartPosition.CenterParent;
            tbNotes.Text = notes;
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(new Button() { Text = "OK", DialogResult = DialogResult.OK });
            this.Controls.Add(tbNotes);
            this.Controls.Add(buttons);
        }
    }

    /// <summary>
    /// Picks the main board among the boards of a certificate.
    /// </summary>
    public class TfrmBoardChooser : TfrmBase
    {
        private readonly ListBox lbBoards = new ListBox() { Dock = DockStyle.Fill, DisplayMember = "DisplayText" };

        public DistributionBoard SelectedBoard { get { return lbBoards.SelectedItem as DistributionBoard; } }

        public TfrmBoardChooser(System.Collections.Generic.List<DistributionBoard> boards)
        {
            this.Text = "Choose the main board";
            this.ClientSize = new System.Drawing.Size(300, 260);
            this.StartPosition = FormStartPosition.CenterParent;
            lbBoards.Items.AddRange(boards.ToArray());
            // Preselecting the first board means OK returns a board; with an empty list,
            // SelectedBoard stays null.
            if (boards.Count > 0)
            {
                lbBoards.SelectedIndex = 0;
            }
            Button ok = new Button() { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            lbBoards.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };
            this.Controls.Add(lbBoards);
            this.Controls.Add(ok);
        }
    }

    /// <summary>
    /// A window of its own showing the board drawing of a project.
    /// </summary>
    public class TfrmDrawing : TfrmBase
    {
        private readonly global::ElectricalDesigner.Controls.Canvas canvas = new global::ElectricalDesigner.Controls.Canvas() { Dock = DockStyle.Fill, DisplayMode = global::ElectricalDesigner.Controls.Canvas.eDisplayMode.Simplified };

        public TfrmDrawing(global::ElectricalDesigner.Controls.Canvas.onItemDoubleClickedHandler onItemDoubleClick)
        {
            this.Text = "Drawing";
            this.Controls.Add(canvas);
            // The caller supplies the handler, so double-clicks on the drawing are handled by the
            // caller's code.
            canvas.OnItemDoubleClick += onItemDoubleClick;
        }

        public void UpdateDrawing(Project project)
        {
            // The project is passed again on each refresh, and Invalidate makes the canvas repaint
            // with it.
            canvas.SetProject(project);
            canvas.Invalidate();
        }
    }
}
