using Garrora.Printing.Renderers;

namespace Garrora.Printing
{
    partial class WPFVisualPageContainer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.visualPage1 = new Garrora.Printing.VisualPage();
            this.SuspendLayout();
            // 
            // visualPage1
            // 
            this.visualPage1.AllowDrop = true;
            this.visualPage1.BackColor = System.Drawing.Color.White;
            this.visualPage1.BGOpacity = 100F;
            this.visualPage1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.visualPage1.DisplayMode = Garrora.Printing.VisualPage.eDisplayMode.Preview;
            this.visualPage1.Location = new System.Drawing.Point(0, 0);
            this.visualPage1.Name = "visualPage1";
            this.visualPage1.Page = null;
            this.visualPage1.PageInfo = new Garrora.Printing.PageInfo();
            this.visualPage1.RendererOptions = new Renderers.RenderOptions
            {
                PrintMode = BaseRenderer.ePrintMode.Print,
                DebugRectangles = false,
                DrawGrid = true,
                DrawPageBounds = false,
                DrawBackgroundUnderlay = false
            };
            this.visualPage1.Size = new System.Drawing.Size(1091, 636);
            this.visualPage1.TabIndex = 0;
            this.visualPage1.Zoom = 1F;
            // 
            // WPFVisualPageContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMargin = new System.Drawing.Size(25, 25);
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.Controls.Add(this.visualPage1);
            this.Margin = new System.Windows.Forms.Padding(3, 3, 3, 25);
            this.Name = "WPFVisualPageContainer";
            this.Size = new System.Drawing.Size(1077, 644);
            this.ResumeLayout(false);

        }

        #endregion

        private VisualPage visualPage1;
    }
}
