namespace WelviMex.Controls_and_Objects
{
    using Garrora.CertificateBuilder.Core;
    using Garrora.CertificateBuilder.Core.CertificateCore;
    using Garrora.Data;

    /// <summary>
    /// Brings a saved certificate up to the current version of its template (the certificate
    /// window's update process): the template's new properties are added to the saved map.
    /// </summary>
    public class CertificateProcessService
    {
        /// <summary>
        /// Does nothing when the template is not on this machine, the certificate holds no map, or
        /// the map is already at the template's version.
        /// </summary>
        public void RunCertificateProcess(TCertificateData certData)
        {
            TVerifiedTemplate template = TVerifiedTemplate.GetTemplate(certData.SchemaGUID, true);
            if (template == null)
            {
                return;
            }

            PropertyMap map = PropertyMap.DeserializePropertyMap(certData.CertificateJson);
            if (map == null || map.SchemaVersion >= template.SchemaVersion)
            {
                return;
            }

            Certificate certificate = Certificate.LoadFromJSON(template.SchemaDataString);
            new CertificateUpgrade(map, certificate, template.SchemaVersion).UpgradeCertificateMap();

            certData.CertificateJson = PropertyMap.SerializeMap(map);
            certData.Update();
        }
    }
}
