/*
 * Holds a keyed image as raw bytes plus a DPI that defaults to 96. The bitmap is decoded lazily
 * from the bytes on first access and then cached. Setting Data drops the cache, so the next read
 * decodes the new bytes. Changing Key raises OnKeyChanged with the old and new keys.
 */
using System;
using System.Drawing;
using System.IO;

namespace Garrora.Printing.Shared.Document
{
    public class ImageResource : IDisposable
    {
        public delegate void OnResourceKeyChangedHandler(ImageResource source, string oldKey, string newKey);

        public event OnResourceKeyChangedHandler OnKeyChanged;

        public ImageResource(){ }

        private string _Key;
        public string Key
        {
            get { return _Key; }
            set {
                string old = _Key;
                _Key = value;
                // Fires on every assignment, even when the key is unchanged, and old is null on
                // the first set.
                OnKeyChanged?.Invoke(this, old, value);
                    }
        }

        private float _dpi = 96;
        public float DPI { get
            {
                return _dpi;

            } set
            {
                _dpi = value;
            } }

        private byte[] _data;
        public byte[] Data
        {
            get
            { return _data; }
            set
            {
                _data = value;
                _bmp = null;
            }

        }

        private Bitmap _bmp;

        [System.Xml.Serialization.XmlIgnore()]
        public Bitmap Image
        {
            get
            {
                // Null or empty data gives a null Image rather than an exception.
                if (_bmp == null && _data != null && _data.Length > 0)
                {
                    // The stream is left open because a GDI+ bitmap built from a stream needs that
                    // stream for as long as the bitmap lives.
                    MemoryStream ms = new MemoryStream(_data);
                    _bmp = new Bitmap(ms);
                }
                return _bmp;
            }

        }

        public ImageResource(string key, byte[] data)
        {
            this.Key = key;
            this.Data = data;
        }

        public void Dispose()
        {
            // Only the cached bitmap is released here, and the byte data stays set.
            if (_bmp != null) _bmp.Dispose();
        }
    }
}
