/*
 * Shows one email attachment as the icon registered for its file type and its file name, and opens
 * the file on a double-click. The path constructor fetches a GDI+ icon bitmap, converts it to a
 * WPF BitmapSource by copying the locked pixel memory, and keeps the path for the click handlers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;

namespace WelviMex.Views.Other_Views.Email {
    /// <summary>
    /// Interaction logic for EmailAttachmentVisual.xaml
    /// </summary>
    public partial class EmailAttachmentVisual : UserControl {

        #region Properties
        /// <summary>
        /// Set only by the path constructor and read by OpenAttachment, so a control made with the
        /// parameterless constructor has no path.
        /// </summary>
        string FullAttachmanetPath { get; set; }
        #endregion

        #region Constructors
        public EmailAttachmentVisual() {
            InitializeComponent();
        }

        public EmailAttachmentVisual(string attachment) : this() {
            this.FullAttachmanetPath = attachment;
            string fileName = Path.GetFileName(attachment);
            string directory = Path.GetDirectoryName(attachment);
            // The icon lookup takes the file name and its directory separately; a null result
            // leaves the image empty while the name still shows.
            Bitmap pic = Garrora.FileTypeAndIcon.RegisteredFileType.GetIconBitmap(fileName, directory, true);
            if(pic != null) {
                imgIcon.Source = Convert(pic);
            }
            lbFilename.Content = fileName;
        }
        #endregion

        #region Convert
        public BitmapSource Convert(System.Drawing.Bitmap bitmap) {
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

            // Copies Stride × Height bytes from Scan0, keeping the bitmap's DPI; this must run
            // before UnlockBits, since Scan0 is valid only while the bits are locked.
            BitmapSource convertedBitmapSource = BitmapSource.Create(
                bitmapData.Width, bitmapData.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
                FromPixelFormat(bitmap.PixelFormat), null, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);

            bitmap.UnlockBits(bitmapData);
            return convertedBitmapSource;
        }

        /// <summary>
        /// Format24bppRgb is stored in B, G, R byte order, hence Bgr24; every other format,
        /// including 32bpp ARGB, is read as Bgra32.
        /// </summary>
        private System.Windows.Media.PixelFormat FromPixelFormat(System.Drawing.Imaging.PixelFormat pf) {
            switch(pf) {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr24;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return System.Windows.Media.PixelFormats.Bgra32;
                default:
                    return System.Windows.Media.PixelFormats.Bgra32;
            }
        }
        #endregion

        #region Open Attachment
        void OpenAttachment() {
            // A file that has since been moved or deleted is silently ignored.
            if(File.Exists(FullAttachmanetPath)) {
                Core.cUtils.ShellFile(FullAttachmanetPath);
            }
        }
        #endregion

        #region EventHandlers (Attachmant Visual)
        private void imgIcon_MouseUp(object sender, MouseButtonEventArgs e) {
            // The image detects a left double-click through MouseUp with ClickCount 2, while the
            // label uses MouseDoubleClick.
            if(e.ChangedButton == MouseButton.Left) {
                if(e.ClickCount == 2) {
                    OpenAttachment();
                }
            }
        }

        private void lbFilename_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            OpenAttachment();
        }
        #endregion

    }
}
