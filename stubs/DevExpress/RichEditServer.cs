// Stand-in for the DevExpress rich text document server (DevExpress.XtraRichEdit and the
// DevExpress.Office import contracts): the vendor library can't be had here. The server holds a
// Document (RichEditDocument.cs), loads HTML, RTF or plain text into it, or any format through an
// importer registered with its import service, and gives the document back as HTML (inline CSS)
// or RTF (RichEditFormats.cs). Only what the project's code uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DevExpress.Office;
using DevExpress.Office.Import;
using DevExpress.Office.Internal;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Internal;

namespace DevExpress.Office
{
    /// <summary>The document a loader fills.</summary>
    public interface IDocumentModel
    {
    }
}

namespace DevExpress.Office.Import
{
    public interface IImporterOptions
    {
    }
}

namespace DevExpress.Office.Internal
{
    /// <summary>A file type offered in a file dialog: its description and extensions.</summary>
    public class FileDialogFilter
    {
        public FileDialogFilter(string description, string extension)
        {
            Description = description;
            Extensions = new List<string> { extension };
        }
        public string Description { get; private set; }
        public List<string> Extensions { get; private set; }
    }

    /// <summary>Loads one document format into a document model.</summary>
    public interface IImporter<TFormat, TResult>
    {
        FileDialogFilter Filter { get; }
        TFormat Format { get; }
        IImporterOptions SetupLoading();
        TResult LoadDocument(IDocumentModel documentModel, Stream stream, IImporterOptions options);
    }
}

namespace DevExpress.XtraRichEdit
{
    /// <summary>A document format, known by its number.</summary>
    public struct DocumentFormat : IEquatable<DocumentFormat>
    {
        private readonly int value;
        public DocumentFormat(int value) { this.value = value; }

        public static readonly DocumentFormat Undefined = new DocumentFormat(0);
        public static readonly DocumentFormat PlainText = new DocumentFormat(1);
        public static readonly DocumentFormat Rtf = new DocumentFormat(2);
        public static readonly DocumentFormat Html = new DocumentFormat(3);

        public bool Equals(DocumentFormat other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is DocumentFormat && Equals((DocumentFormat)obj); }
        public override int GetHashCode() { return value; }
        public static bool operator ==(DocumentFormat a, DocumentFormat b) { return a.Equals(b); }
        public static bool operator !=(DocumentFormat a, DocumentFormat b) { return !a.Equals(b); }
        public override string ToString() { return value.ToString(); }
    }

    public class RichEditDocumentServerOptions
    {
        public RichEditDocumentServerOptions() { Export = new RichEditExportOptions(); }
        public RichEditExportOptions Export { get; private set; }
    }

    public class RichEditExportOptions
    {
        public RichEditExportOptions() { Html = new Export.HtmlDocumentExporterOptions(); }
        public Export.HtmlDocumentExporterOptions Html { get; private set; }
    }

    /// <summary>
    /// A document without a window: load, edit through Document, save as HTML or RTF.
    /// </summary>
    public class RichEditDocumentServer : IServiceProvider, IDisposable
    {
        private readonly DocumentImportManagerService importers = new DocumentImportManagerService();

        public RichEditDocumentServer()
        {
            Document = new Document();
            Options = new RichEditDocumentServerOptions();
            Model = new Model.DocumentModel(this);
        }

        public Document Document { get; private set; }
        public RichEditDocumentServerOptions Options { get; private set; }
        internal Model.DocumentModel Model { get; private set; }

        /// <summary>The document as HTML, laid out by Options.Export.Html.</summary>
        public string HtmlText
        {
            get { return HtmlFormat.Export(Document, Options.Export.Html); }
            set { Document.Clear(); HtmlFormat.Import(Document, value ?? "", 0); }
        }

        public string RtfText
        {
            get { return RtfFormat.Export(Document); }
            set { Document.Clear(); RtfFormat.Import(Document, value ?? ""); }
        }

        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (Atom a in Document.Atoms)
                {
                    if (a.IsParagraphMark) sb.Append("\r\n");
                    else if (!a.IsImage) sb.Append(a.Ch);
                }
                return sb.ToString(0, Math.Max(0, sb.Length - 2));
            }
            set { Document.Clear(); Document.AppendText(value ?? ""); }
        }

        public bool CreateNewDocument(bool raiseInvalidOperation)
        {
            Document.Clear();
            return true;
        }

        public bool CreateNewDocument()
        {
            return CreateNewDocument(false);
        }

        /// <summary>
        /// Without a registered importer, the stream is read whole as text (UTF-8, or as its
        /// byte-order mark says), and only HTML, RTF and plain text are understood; any other
        /// format throws ArgumentException in Load, while the DevExpress server reads formats such
        /// as DOCX itself.
        /// </summary>
        public void LoadDocument(Stream stream, DocumentFormat format)
        {
            Document.Clear();
            Load(stream, format);
        }

        /// <summary>Loads as LoadDocument does; the document keeps no file name.</summary>
        public void LoadDocumentTemplate(Stream stream, DocumentFormat format)
        {
            Document.Clear();
            Load(stream, format);
        }

        private void Load(Stream stream, DocumentFormat format)
        {
            IImporter<DocumentFormat, bool> importer = importers.GetImporter(format);
            if (importer != null)
            {
                importer.LoadDocument(Model, stream, importer.SetupLoading());
                return;
            }
            string text = new StreamReader(stream, Encoding.UTF8, true).ReadToEnd();
            if (format == DocumentFormat.Html)
            {
                HtmlFormat.Import(Document, text, 0);
            }
            else if (format == DocumentFormat.Rtf)
            {
                RtfFormat.Import(Document, text);
            }
            else if (format == DocumentFormat.PlainText)
            {
                Document.AppendText(text);
            }
            else
            {
                throw new ArgumentException("No importer is registered for document format " + format + ".", "format");
            }
        }

        /// <summary>
        /// Only the import manager service is offered and every other type gives null, unlike the
        /// DevExpress server, which supplies many services through GetService.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IDocumentImportManagerService) ? importers : null;
        }

        /// <summary>
        /// Disposing does nothing in this stub, unlike the DevExpress server, which releases its
        /// internal resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace DevExpress.XtraRichEdit.Internal
{
    /// <summary>The importers a document server knows, by format.</summary>
    public interface IDocumentImportManagerService
    {
        IImporter<DocumentFormat, bool> GetImporter(DocumentFormat format);
        void RegisterImporter(IImporter<DocumentFormat, bool> importer);
    }

    internal class DocumentImportManagerService : IDocumentImportManagerService
    {
        private readonly Dictionary<DocumentFormat, IImporter<DocumentFormat, bool>> importers = new Dictionary<DocumentFormat, IImporter<DocumentFormat, bool>>();

        public IImporter<DocumentFormat, bool> GetImporter(DocumentFormat format)
        {
            IImporter<DocumentFormat, bool> importer;
            return importers.TryGetValue(format, out importer) ? importer : null;
        }

        public void RegisterImporter(IImporter<DocumentFormat, bool> importer)
        {
            importers[importer.Format] = importer;
        }
    }
}

namespace DevExpress.XtraRichEdit.Model
{
    /// <summary>The document a server's importers fill.</summary>
    public class DocumentModel : IDocumentModel
    {
        internal DocumentModel(RichEditDocumentServer server)
        {
            InternalAPI = new InternalApi(server);
        }

        public InternalApi InternalAPI { get; private set; }

        public class InternalApi
        {
            private readonly RichEditDocumentServer server;
            internal InternalApi(RichEditDocumentServer server) { this.server = server; }

            /// <summary>Setting RTF replaces the document with it.</summary>
            public string RtfText
            {
                get { return server.RtfText; }
                set { server.RtfText = value; }
            }
        }
    }
}

namespace DevExpress.XtraRichEdit.Import
{
    public class PlainTextDocumentImporterOptions : IImporterOptions
    {
        protected virtual DocumentFormat Format { get { return DocumentFormat.PlainText; } }
    }
}

namespace DevExpress.XtraRichEdit.Export
{
    [Flags]
    public enum DocumentPropertyNames
    {
        None = 0,
        Title = 1,
        Author = 2,
        All = Title | Author
    }

    public class HtmlDocumentExporterOptions
    {
        public Html.CssPropertiesExportType CssPropertiesExportType { get; set; } = Html.CssPropertiesExportType.Inline;
        public DocumentPropertyNames ExportedDocumentProperties { get; set; } = DocumentPropertyNames.All;
        public Html.ExportRootTag ExportRootTag { get; set; } = Html.ExportRootTag.Html;
        /// <summary>With false, formatting equal to the document's defaults is not written.</summary>
        public bool DefaultCharacterPropertiesExportToCss { get; set; } = true;
    }
}

namespace DevExpress.XtraRichEdit.Export.Html
{
    /// <summary>Where formatting goes; this stand-in writes it inline in every case.</summary>
    public enum CssPropertiesExportType { Style, Link, Inline }

    public enum ExportRootTag { Html, Body }
}
