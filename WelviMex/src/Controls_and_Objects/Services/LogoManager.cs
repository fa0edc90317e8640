using System;
using System.IO;
using System.Windows.Media.Imaging;
using Garrora.Data;

namespace WelviMex.Controls_and_Objects.Services
{
    /// <summary>
    /// A logo kept as a document in the database, found through a setting that holds the
    /// document's ID (-1: no logo). Loading a file stores it as a new document and points the
    /// setting at it; whoever registered a callback is handed the image (null once cleared).
    /// </summary>
    public abstract class LogoManager
    {
        private Action<BitmapFrame> imageSetCallback;

        /// <summary>
        /// The title shown above the logo.
        /// </summary>
        public abstract string LogoLabelTitle { get; }

        /// <summary>
        /// The setting that holds the logo document's ID.
        /// </summary>
        protected abstract int LogoDocumentID { get; set; }

        public void RegisterImageSetCallback(Action<BitmapFrame> callback)
        {
            imageSetCallback = callback;
        }

        /// <summary>
        /// Asks for an image file, stores it as the logo and shows it.
        /// </summary>
        public void LoadLogo()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files|*.*"
            };
            if (dialog.ShowDialog() == true)
            {
                TDocument document = new TDocument(dialog.FileName, true);
                document.Update();
                LogoDocumentID = document.ID;
                ShowImage(document.Data);
            }
        }

        public void ClearLogo()
        {
            LogoDocumentID = -1;
            imageSetCallback?.Invoke(null);
        }

        /// <summary>
        /// Shows the stored logo, if there is one.
        /// </summary>
        public void LoadLogoFromDB()
        {
            ShowImage(GetLogoData());
        }

        /// <summary>
        /// The stored logo's bytes; null when there is none.
        /// </summary>
        public byte[] GetLogoData()
        {
            if (LogoDocumentID <= 0)
            {
                return null;
            }
            return new TDocument(LogoDocumentID, TBase.DefaultReadOption).Data;
        }

        private void ShowImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                imageSetCallback?.Invoke(null);
                return;
            }
            using (var stream = new MemoryStream(data))
            {
                imageSetCallback?.Invoke(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
            }
        }
    }
}
