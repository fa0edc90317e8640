/*
 * Exposes a print mode's title and description to templates under the names "Mode.Title" and
 * "Mode.Description". Any other name, or a null mode, gives null.
 */
using Garrora.CertificateBuilder.Core.Print;
using Garrora.Printing.Binding;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class ModeBinder : TemplateBinder
    {
        public CertificatePrintMode Mode { get;private set; }

        /// <summary>
        /// The mode is also passed to the base binder's constructor.
        /// </summary>
        public ModeBinder(CertificatePrintMode mode) : base(mode)
        {
            Mode = mode;
        }

        public override object GetValue(string propertyname)
        {
            if (Mode != null)
            {
                if (propertyname == "Mode.Title")
                    return Mode.Title;

                if (propertyname == "Mode.Description")
                    return Mode.Description;

            }
            return null;
        }
    }
}
