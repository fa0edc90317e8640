/*
 * Builds the notes view in code: a list that shows each note by its Notes_PlainText, and under it
 * a multi-line text box with an Add Note button to its right. A click on the button passes any
 * non-blank text on to AddNote.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Controls
{
    /// <summary>
    /// The notes kept on one property of a record: the notes so far, oldest first, and a box to
    /// add a note. SetDataBinding (GarroraWPFNotesControl.Data.cs) names the record and property.
    /// </summary>
    public partial class GarroraWPFNotesControl : UserControl
    {
        private readonly ListBox lbNotes = new ListBox();
        private readonly TextBox tbNewNote = new TextBox();
        private readonly Button btnAdd = new Button();

        public GarroraWPFNotesControl()
        {
            lbNotes.DisplayMemberPath = "Notes_PlainText";
            tbNewNote.AcceptsReturn = true;
            tbNewNote.TextWrapping = TextWrapping.Wrap;
            tbNewNote.MinHeight = 40;
            btnAdd.Content = "Add Note";
            btnAdd.Margin = new Thickness(5, 0, 0, 0);
            btnAdd.VerticalAlignment = VerticalAlignment.Bottom;
            btnAdd.Click += BtnAdd_Click;

            // A DockPanel's last child fills whatever space is left, by default. So the button,
            // docked right, is added before the text box that should fill the rest of the row.
            var newNotePanel = new DockPanel { Margin = new Thickness(0, 5, 0, 0) };
            DockPanel.SetDock(btnAdd, Dock.Right);
            newNotePanel.Children.Add(btnAdd);
            newNotePanel.Children.Add(tbNewNote);

            var root = new DockPanel();
            // The same rule applies here: the new-note row is docked at the bottom and added
            // first, so the list fills the space above it.
            DockPanel.SetDock(newNotePanel, Dock.Bottom);
            root.Children.Add(newNotePanel);
            root.Children.Add(lbNotes);
            Content = root;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text is not passed on, and the box is not cleared here.
            if (!string.IsNullOrWhiteSpace(tbNewNote.Text))
            {
                AddNote(tbNewNote.Text);
            }
        }

        partial void AddNote(string text);
    }
}
