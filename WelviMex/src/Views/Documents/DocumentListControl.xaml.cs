using Garrora.Data;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Documents
{
    /// <summary>
    /// The documents attached to a record (a company, a site or a member of staff); a double
    /// click opens the document.
    /// </summary>
    public partial class DocumentListControl : UserControl
    {
        public DocumentListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the documents of the owner; no owner gives an empty list.
        /// </summary>
        public void Init(TBase owner)
        {
            GC_Documents.ItemsSource = owner == null ? null : TDocument.GetList(owner.ID, owner.DatabaseTable, owner);
        }

        private void GC_Documents_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TDocument document = GC_Documents.SelectedItem as TDocument;

            if (document != null)
            {
                document.Open();
            }
        }
    }
}
