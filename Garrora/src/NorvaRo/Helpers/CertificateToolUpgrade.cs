/*
 * Deletes each certificate lookup returned by TCertificateLookUp.GetList(false), giving the same
 * reason text for every deletion.
 */
using Garrora.Data;

namespace NorvaRo.Helpers
{
    public class CertificateToolUpgrade
    {
        public void Run()
        {
            foreach(var cert in TCertificateLookUp.GetList(false))
            {
                cert.Delete(true, "part of cert lookup upgrade");
            }
        }
    }
}
