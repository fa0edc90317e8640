/*
 * A modal dialog reads a phase, circuit count, start number and name format from its controls. On
 * OK it passes them, with the highest group among the board's children, to
 * CircuitGenerator.Generate. It raises OnGenerateCircuits with the result and the board given at
 * construction, then closes with OK. Cancel only sets the dialog result.
 */
using ElectricalDesigner.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    public class TfrmCircuitWizard : TfrmBase
    {
        /// <summary>
        /// BuildCircuits always passes the board explicitly, so subscribers receive null only when
        /// the form was built without one.
        /// </summary>
        public delegate void OnGenerateCircuitsHandler(List<Circuit> NewCircuits, DistributionBoard board = null);
        public event OnGenerateCircuitsHandler OnGenerateCircuits;
        private IContainer components;

        private Label label1;
        private NumericUpDown tbPhase;
        private Label label2;
        private NumericUpDown tbCount;
        private Label label3;
        private NumericUpDown tbStart;
        private CheckBox checkBox1;
        private Button btnCancel;
        private Button btnOk;
        private Label label4;
        private TextBox tbFormat;

        private DistributionBoard Board { get; set; }

        public TfrmCircuitWizard(DistributionBoard board = null)
        {
            this.InitializeComponent();
            this.Board = board;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Circuits are built and handed on before DialogResult is set, since setting it closes
            // the modal form.
            this.BuildCircuits();
            base.DialogResult = DialogResult.OK;
        }

        private void BuildCircuits()
        {
            List<Circuit> circuits = new List<Circuit>();
            // The decimal values cast exactly because the controls allow only whole numbers: phase
            // 1–3, start 1–10,000,000, and count from 1 up to the control's default maximum of
            // 100.
            var start = (int)this.tbStart.Value;
            var count = (int)this.tbCount.Value;
            var phase = (int)this.tbPhase.Value;
            var format = this.tbFormat.Text;
            // Stays 0 when there is no board; for children in groups 2, 5 and 3 it becomes 5.
            int maxGroup = 0;
            // Max throws on an empty sequence, hence the count check. With no board or no
            // children, groups start at 1. Every child must be a Circuit or the cast throws.
            if (Board != null && Board.Children.Count > 0)
                maxGroup = Board.Children.Max(o => ((Circuit)o).Group);

            circuits.AddRange(CircuitGenerator.Generate(count, phase, start, format, maxGroup));
            // Subscribers get the new circuits while the dialog is still open, and the board may
            // be null.
            this.OnGenerateCircuits?.Invoke(circuits, Board);
         
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// BeginInit and EndInit let Minimum, Maximum and Value be set in any order without
        /// clamping in between.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.tbPhase = new NumericUpDown();
            this.label2 = new Label();
            this.tbCount = new NumericUpDown();
            this.label3 = new Label();
            this.tbStart = new NumericUpDown();
            this.checkBox1 = new CheckBox();
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.label4 = new Label();
            this.tbFormat = new TextBox();
            this.tbPhase.BeginInit();
            this.tbCount.BeginInit();
            this.tbStart.BeginInit();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(21, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(37, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Phase";
            this.tbPhase.Location = new Point(126, 12);
            this.tbPhase.Maximum = new Decimal(new int[4]
            {
        3,
        0,
        0,
        0
            });
            this.tbPhase.Minimum = new Decimal(new int[4]
            {
        1,
        0,
        0,
        0
            });
            this.tbPhase.Name = "tbPhase";
            this.tbPhase.Size = new Size(120, 20);
            this.tbPhase.TabIndex = 1;
            this.tbPhase.Value = new Decimal(new int[4]
            {
        1,
        0,
        0,
        0
            });
            this.label2.AutoSize = true;
            this.label2.Location = new Point(21, 46);
            this.label2.Name = "label2";
            this.label2.Size = new Size(92, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Number of circuits";
            this.tbCount.Location = new Point(126, 44);
            this.tbCount.Minimum = new Decimal(new int[4]
            {
        1,
        0,
        0,
        0
            });
            this.tbCount.Name = "tbCount";
            this.tbCount.Size = new Size(120, 20);
            this.tbCount.TabIndex = 3;
            this.tbCount.Value = new Decimal(new int[4]
            {
        10,
        0,
        0,
        0
            });
            this.label3.AutoSize = true;
            this.label3.Location = new Point(21, 85);
            this.label3.Name = "label3";
            this.label3.Size = new Size(69, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Start Number";
            this.tbStart.Location = new Point(126, 78);
            this.tbStart.Maximum = new Decimal(new int[4]
            {
        10000000,
        0,
        0,
        0
            });
            this.tbStart.Minimum = new Decimal(new int[4]
            {
        1,
        0,
        0,
        0
            });
            this.tbStart.Name = "tbStart";
            this.tbStart.Size = new Size(120, 20);
            this.tbStart.TabIndex = 5;
            this.tbStart.Value = new Decimal(new int[4]
            {
        1,
        0,
        0,
        0
            });
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(126, 114);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(77, 17);
            this.checkBox1.TabIndex = 6;
            this.checkBox1.Text = "Split Board";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.btnCancel.Location = new Point(171, 170);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
            this.btnOk.Location = new Point(90, 170);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.BtnOk_Click);
            this.label4.AutoSize = true;
            this.label4.Location = new Point(24, 136);
            this.label4.Name = "label4";
            this.label4.Size = new Size(39, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Format";
            this.tbFormat.Location = new Point(126, 132);
            this.tbFormat.Name = "tbFormat";
            this.tbFormat.Size = new Size(120, 20);
            this.tbFormat.TabIndex = 10;
            this.tbFormat.Text = "{Number}/L{Phase}";
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(267, 205);
            this.Controls.Add(this.tbFormat);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.tbStart);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbCount);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbPhase);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = nameof(TfrmCircuitWizard);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Circuit Creator";
            this.tbPhase.EndInit();
            this.tbCount.EndInit();
            this.tbStart.EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
