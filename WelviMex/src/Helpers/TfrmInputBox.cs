/*
 * Shows a fixed-size dialog with a prompt, a text box filled with the default and OK and Cancel
 * buttons; the caller reads InputValue once the dialog has closed with OK.
 */
using System.Windows.Forms;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Asks for one line of text: a prompt, a text box holding the default, OK and Cancel. After
    /// OK, InputValue holds what was typed.
    /// </summary>
    public class TfrmInputBox : Form
    {
        private readonly TextBox tbInput;

        public string InputValue
        {
            // Reads the text box directly, so before any edit it returns the defaultValue given to
            // the constructor.
            get { return tbInput.Text; }
        }

        public TfrmInputBox(string title, string prompt, string defaultValue)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            Width = 460;
            Height = 190;

            Label message = new Label { Text = prompt, AutoSize = false, Dock = DockStyle.Top, Height = 60 };
            tbInput = new TextBox { Text = defaultValue, Dock = DockStyle.Top };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            // With RightToLeft flow the first control added sits at the right edge, so Cancel ends
            // up rightmost and OK to its left.
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            // Enter presses OK and Esc presses Cancel, and each button's DialogResult closes the
            // form with that result.
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // Order matters: WinForms docks the last-added control first, so message takes the
            // top, tbInput sits under it and the Fill panel gets what is left; adding buttons
            // after the others would let it fill the space before they are docked.
            Controls.Add(buttons);
            Controls.Add(tbInput);
            Controls.Add(message);
        }
    }
}
