/*
 * Resolves template binding names to property values of a TCertificateData record through
 * component-model reflection. The descriptor collection is built on the first lookup and reused
 * afterwards. An unknown name, or any exception during lookup or read, yields null.
 */
using Garrora.Data;
using Garrora.Printing.Binding;

using System.ComponentModel;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class CertificateDBBinder : TemplateBinder
    {
        private TCertificateData Certificate { get;  set; }

        public CertificateDBBinder(TCertificateData certificate) : base(certificate)
        {
            Certificate = certificate;

        }

        PropertyDescriptorCollection PDC;

        public override object GetValue(string propertyname)
        {
            try
            {
                if (PDC == null)
                {
                    PDC = TypeDescriptor.GetProperties(Certificate);
                }
                // The true argument makes the match ignore case, so "certificatedate" finds
                // CertificateDate.
                PropertyDescriptor pd = PDC.Find(propertyname, true);
                if (pd != null)
                {
                    return pd.GetValue(Certificate);
                }
            }
            catch
            {

            }

            return null;
        }

        

    }
}
