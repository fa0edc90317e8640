/*
 * Packages one reusable control with its title, category, colours and the type definitions it
 * refers to, and attaches that control under a parent on demand. TemplateGuidMap pairs a map GUID
 * with a short code and a description.
 */
using Garrora.CertificateBuilder.Core.Controls;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core
{
    public class CertificateComponent
    {
        public string Title { get; set; }
        public string Category { get; set; }
        public Garrora.CertificateBuilder.Core.Controls.BaseControl Control { get; set; }

        public List<ColourValues> ColourValues { get; set; }

        public List<CertificateCore.CertificateType> ReferenceTypes { get; set; }


        /// <summary>
        /// Starts both lists empty, not null, so callers can add items without checking.
        /// </summary>
        public CertificateComponent()
        {
            this.ColourValues = new List<ColourValues>();
            this.ReferenceTypes = new List<CertificateCore.CertificateType>();
        }

        /// <summary>
        /// Throws if Control is null; the parent passed in becomes the control's parent.
        /// </summary>
        public void Deflate(Garrora.CertificateBuilder.Core.Controls.BaseControl parent)
        {
            this.Control.SetParent(parent);
        }

    }

    public class TemplateGuidMap
    {
        public string MapGUID { get; set; }
        public string ShortCode { get; set; }
        public string Description { get; set; }
    }
}
