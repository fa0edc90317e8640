/*
 * Abstract base for DocumentVisitorBase subclasses that build text in one StringBuilder, created
 * empty per instance and exposed to subclasses as Buffer.
 */
using System;
using System.Text;
using DevExpress.XtraRichEdit.API.Native;

namespace Garrora.Notes
{
    public abstract class BufferedDocumentVisitor : DocumentVisitorBase 
    {
        readonly StringBuilder buffer;

        protected BufferedDocumentVisitor()
        {
            buffer = new StringBuilder();
        }

        protected StringBuilder Buffer { get { return buffer; } }

    }

}
