/*
 * Defines the request and response shapes for customer, update-status and application-update
 * calls. UpdatesStatusResponse derives HasCover from CoverStatus.
 * UpdateApplicationResponse.GenerateCheckSum computes an MD5 checksum over a colon-joined string
 * of its URL, token, update flag and version.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Garrora.Data;
using VersionInfo = Garrora.Data.DatabaseDataManager.VersionInfo;

namespace Garrora.CertificateBuilder.Core.Network
{
    public class CustomerRequest
    {
        public string MinorFlavour { get; set; }
        public string MajorFlavour { get; set; }
    }

	/// <summary>
	/// The updates status request
	/// </summary>
	public class UpdatesStatusRequest
	{
		public string ProductCode { get; set; }
		public string CompanyName { get; set; }
		public global::Core.eMinorFlavour RequestingApplicationFlavour { get; set; }
		public CustomerUpdate.eUpdateChannel UpdateChannel { get; set; }
		public VersionInfo.ApplicationVersionInfo VersionInfo { get; set; }
		public string RequestID { get; set; }
	}

	/// <summary>
	/// The updates status response
	/// </summary>
	public class UpdatesStatusResponse
	{
        public enum eCoverStatus
        {
            None = 0,
            Covered = 1,
            ExpiresSoon = 2,
            Expired = 3,
            Error = 4
        }
		/// <summary>
		/// Defaults to Error, so a response whose status is never set reports no cover.
		/// </summary>
		public eCoverStatus CoverStatus { get; set; } = eCoverStatus.Error;

        /// <summary>
        /// True only for Covered (1) and ExpiresSoon (2); None, Expired and Error give false.
        /// </summary>
        public bool HasCover => CoverStatus == eCoverStatus.Covered || CoverStatus == eCoverStatus.ExpiresSoon;

		public DateTime? CoverExpiryDate { get; set; }

		public string AccountManagerName { get; set; }

		public List<string> Messages { get; set; } = new List<string>();

        public int GarroraCompanyID { get; set; }
	}

    public class FeatureItem
    {
        public GalbeZoCustomerCertificateUpdate.eFeature Feature { get; set; }
        public bool Enabled { get; set; }
    }

	/// <summary>
	/// The update application response
	/// </summary>
	public class UpdateApplicationResponse
	{
        #region Properties
		public string URL { get; set; }
        public string AuthenticationToken { get; set; }
        public bool UpdateAvailable { get; set; }
        public VersionInfo.ApplicationVersionInfo UpdateVersionInfo { get; set; }
        public VersionInfo.ApplicationVersionInfo RequestVersionInfo { get; set; }
        public string CheckSum { get; set; }
        public string Message { get; set; }
        public List<string> CoverMessages { get; set; }
        /// <summary>
        /// Defaults to unknown until the server channel is set.
        /// </summary>
        public CustomerUpdate.eUpdateChannel ServerChannel { get; set; } = CustomerUpdate.eUpdateChannel.unknown;
        #endregion

        public static string GenerateCheckSum(UpdateApplicationResponse r)
        {
            using (MD5 md5 = MD5.Create())
            {
                // For URL "u", token "t" and an available update the string is "u:t:True:"
                // followed by the version text; UpdateVersionInfo must be non-null.
                string s = $"{r.URL}:{r.AuthenticationToken}:{r.UpdateAvailable}:{r.UpdateVersionInfo.ToString()}";
                byte[] d = Encoding.ASCII.GetBytes(s);
                byte[] d2 = md5.ComputeHash(d);
                // The 16 hash bytes are decoded as ASCII, one character per byte, giving a
                // 16-character string.
                return Encoding.ASCII.GetString(d2);
            }
        }
        /// <summary>
        /// Starts as an empty list, so a response with no features still enumerates.
        /// </summary>
        public List<FeatureItem> RemoteFeatureSet { get; set; } = new List<FeatureItem>();
    }

}
