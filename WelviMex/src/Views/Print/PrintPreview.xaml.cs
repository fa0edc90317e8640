using System;
using System.Linq;
using System.Windows;
using Garrora.Printing;
using Garrora.Printing.Shared.Entities;

namespace WelviMex.Views.Print
{
    /// <summary>
    /// The program's print preview: the pages of a PrintPreviewContainer (a WinForms control,
    /// hosted here), the print options of each certificate beside them (PrintOption: the optional
    /// pages to leave out), and print, PDF, page and zoom buttons.
    /// </summary>
    public partial class PrintPreview : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        private readonly PrintPreviewContainer PreviewContainer;

        public PrintPreview(PrintPreviewContainer ppc)
        {
            InitializeComponent();
            PreviewContainer = ppc;
            PreviewHost.Child = ppc;
            ppc.PageChanged += (sender, e) => ShowPageNumber();
            foreach (PrintEngine.PrintPackage package in ppc.Packages)
            {
                // Only certificates with optional pages have options to show.
                if (package.Document.Pages.Any(o => o.RequiredmentType != PageEntity.ePageRequirmentType.Required))
                    pnlOptions.Children.Add(new PrintOption(package, ppc));
            }
            if (pnlOptions.Children.Count == 0)
                pnlPrintOptions.Visibility = Visibility.Collapsed;
            ShowPageNumber();
        }

        /// <summary>
        /// The file name the certificates were printed under (e.g. "EICR-12.pdf"): the PDF's name
        /// offered and the print job's name.
        /// </summary>
        private string OutputFilename
        {
            get { return PreviewContainer.Packages.Select(o => o.OutputFilename).FirstOrDefault(o => !string.IsNullOrWhiteSpace(o)) ?? string.Empty; }
        }

        private void ShowPageNumber()
        {
            txtPage.Text = string.Format("{0} of {1}", PreviewContainer.PageNumber, PreviewContainer.PageCount);
        }

        /// <summary>
        /// Stops a print that is under way; called when the window closes.
        /// </summary>
        public void CancelPrint()
        {
            PreviewContainer.CancelPrint();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            PreviewContainer.Print(string.IsNullOrEmpty(OutputFilename) ? Title : OutputFilename);
        }

        private void BtnPDF_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "Portable Document Format (*.pdf)|*.pdf",
                FileName = OutputFilename
            };
            if (dlg.ShowDialog(this) == true)
            {
                try
                {
                    PreviewContainer.SavePDF(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Error Saving PDF: {0}", ex.Message), "PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            PreviewContainer.MovePrev();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            PreviewContainer.MoveNext();
        }

        private void BtnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            PreviewContainer.ZoomIn();
        }

        private void BtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            PreviewContainer.ZoomOut();
        }
    }
}
