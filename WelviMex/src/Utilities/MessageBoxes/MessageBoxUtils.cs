using System.Windows;

namespace WelviMex.Utilities.MessageBoxes
{
    /// <summary>
    /// The message boxes that several windows show alike.
    /// </summary>
    public static class MessageBoxUtils
    {
        /// <summary>
        /// Asks whether unsaved changes are saved (Yes), dropped (No) or the window stays open
        /// (Cancel); the title names what was changed, when given.
        /// </summary>
        public static MessageBoxResult UnsavedChangesWarning(string title = null)
        {
            string message = string.IsNullOrEmpty(title)
                ? "You have unsaved changes. Do you want to save them?"
                : string.Format("You have unsaved changes to {0}. Do you want to save them?", title);
            return MessageBox.Show(message, "Unsaved changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Asks the given question on unsaved changes: save (Yes), drop them (No) or stay (Cancel).
        /// </summary>
        public static MessageBoxResult SaveQuestion(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
        }
    }
}
