using System.Collections.Generic;
using Garrora.Data;

namespace WelviMex.Controls
{
    public partial class GarroraWPFNotesControl
    {
        private TBase source;
        private string property;

        /// <summary>
        /// Shows the notes kept on the property of this record; added notes go to it too.
        /// </summary>
        public void SetDataBinding(TBase source, string property)
        {
            this.source = source;
            this.property = property;
            LoadNotes();
        }

        private void LoadNotes()
        {
            // With no record or property the list is empty; notes are shown oldest first.
            List<TNote> notes = source == null || string.IsNullOrEmpty(property) ? new List<TNote>() : TNote.GetList(source, property);
            notes.Sort((a, b) => a.DateAdded.CompareTo(b.DateAdded));
            lbNotes.ItemsSource = notes;
        }

        partial void AddNote(string text)
        {
            // Without a binding the note is not stored and its text stays in the box.
            if (source == null || string.IsNullOrEmpty(property))
            {
                return;
            }
            TNote note = new TNote();
            note.Add();
            note.ForeignObject = source;
            note.Property = property;
            note.Notes = text;
            note.Update();
            // The box is cleared and the list reloaded only after the note has been stored.
            tbNewNote.Clear();
            LoadNotes();
        }
    }
}
