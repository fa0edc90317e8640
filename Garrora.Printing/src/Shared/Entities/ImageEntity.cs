/*
 * Holds a picture as raw bytes with a position, size and alignment settings, and passes itself to
 * the renderer's DrawImage. Bytes arrive by three routes: assigning Filename reads the file into
 * memory, ImageData or SetData store an array directly, and assigning ImageRef discards any bytes
 * held so far. GetSize converts the stored size through the renderer's DPI, while the
 * parameterless overload returns the raw width and height.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Designer;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class ImageEntity : Entity, IImage
    {
        [XmlIgnore]
        public override string HelpContext
        {
            get
            {
                return "https://help.example/37";
            }
        }
        private TransformComponent _Transfrom;
        private SizeComponent _Size;
        private string _Filename = string.Empty;
        private string _ImageRef = string.Empty;

        public bool FitToBounds { get; set; }
        public Entity.eAlignment HorizontalAlignment { get; set; }
        public Entity.eVAlignment VerticalAlignment { get; set; }
        public virtual string PropertyName { get; set; }
        public TransformComponent Transform { get => _Transfrom; set => _Transfrom = value; }
        public SizeComponent Size { get => _Size; set => _Size = value; }

        [RefCopy]
        private byte[] _ImageData;
        public float DPI { get { return 96.0f; } }

        public string ImageRef
        {
            get { return _ImageRef; }
            // Setting the reference clears the held bytes even when the new value equals the old
            // one, so ImageData reads null until data is loaded or set again.
            set { _ImageRef = value; _ImageData = null; }
        }

        /// <summary>
        /// Filename is left out of XML output, while ImageData has no such attribute, so a
        /// serialized image keeps its bytes but not the path they came from.
        /// </summary>
        [Editor(typeof(FilenamePropertyGridEditor), typeof(UITypeEditor))]
        [XmlIgnore]
        public string Filename
        {
            get { return _Filename; }
            // The field must be assigned before loading, because the loader reads the Filename
            // property rather than its parameter.
            set { _Filename = value; LoadByteDataFromFile(value); }
        }

        public static List<string> IMAGE_FILE_TYPES = new List<string>() { ".jpg", ".png" };



        void LoadByteDataFromFile(string filename)
        {
            // An empty name, or a path that doesn't exist, leaves the current bytes untouched
            // instead of clearing them.
            if (!string.IsNullOrEmpty(Filename))
            {
                if (File.Exists(Filename))
                {
                    using (FileStream st = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                    {
                        _ImageData = new byte[st.Length];
                        st.Read(_ImageData, 0, (int)st.Length);
                    }
                }
            }
        }

        public byte[] ImageData { get => _ImageData; set => _ImageData = value; }
        public override bool MaintainAspect { get; set; } = true;

        public ImageEntity()
        {
            _Transfrom = new TransformComponent();
            _Size = new SizeComponent();
            _Size.Width = 1.0f;
            _Size.Height = 1.0f;
        }

        public override object Clone()
        {
            return ObjctCopy.Copy<ImageEntity>(this);
        }

        public override int Render(IRenderer renderer)
        {
            renderer.DrawImage(this);
            return (int)RenderState.Success;
        }

        public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF(_Size.GetWidth(renderer.DPIX), _Size.GetHeight(renderer.DPIY));
        }

        public SizeF GetSize()
        {
            return new SizeF(_Size.Width, _Size.Height);
        }

        public override string ToString()
        {
            return string.Format("Image ({0})", Filename);
        }

        public void SetData(byte[] data)
        {
            _ImageData = data;
        }
    }
}
