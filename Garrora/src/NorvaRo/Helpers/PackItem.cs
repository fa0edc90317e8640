namespace NorvaRo.Helpers
{
    public class PackItem
    {
        /// <summary>
        /// Identifies a template pack by its GUID.
        /// </summary>
        public string PackGuid { get; set; }

        public string Client_Title { get; set; }

        public string BaseColourHex { get; set; }

        public int CertificateGroupID { get; set; }
    }

}
