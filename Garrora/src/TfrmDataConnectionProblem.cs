using System.Windows.Forms;

namespace Garrora
{
    /// <summary>
    /// Asks what to do when the database cannot be reached: retry, ignore, change the
    /// connection or exit. Shown by DatabaseRetry when the program hands in no handler of its own.
    /// </summary>
    public class TfrmDataConnectionProblem : Form
    {
        public bool showIgnoreBtn = true;
        public bool showSelectConnectionBtn = true;
        public bool showExitBtn = true;

        public DatabaseRetry.eDatabaseRetryOptions WindowResult { get; private set; }

        public TfrmDataConnectionProblem()
        {
            Text = "Database connection problem";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            Width = 460;
            Height = 170;
        }

        /// <summary>
        /// True when one of the buttons closed the window; WindowResult then says which.
        /// </summary>
        public bool DoShowDialog()
        {
            Label message = new Label
            {
                Text = "The connection to the database has been lost.",
                AutoSize = false,
                Dock = DockStyle.Top,
                Height = 60,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            AddButton(buttons, "Retry", DatabaseRetry.eDatabaseRetryOptions.Retry, true);
            AddButton(buttons, "Ignore", DatabaseRetry.eDatabaseRetryOptions.Ignore, showIgnoreBtn);
            AddButton(buttons, "Change connection", DatabaseRetry.eDatabaseRetryOptions.ChangeConnection, showSelectConnectionBtn);
            AddButton(buttons, "Exit", DatabaseRetry.eDatabaseRetryOptions.Exit, showExitBtn);
            Controls.Add(buttons);
            Controls.Add(message);
            return ShowDialog() == DialogResult.OK;
        }

        private void AddButton(FlowLayoutPanel panel, string text, DatabaseRetry.eDatabaseRetryOptions option, bool visible)
        {
            if (!visible)
                return;
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) =>
            {
                WindowResult = option;
                DialogResult = DialogResult.OK;
            };
            panel.Controls.Add(b);
        }
    }
}
