/*
 * Certificate reminder kinds; only CertificateRenewal has a Description giving it spaced display
 * text.
 */
namespace Garrora
{
	using System.ComponentModel;
	using System.Resources;
	using Garrora.Utilities;

	public enum eCertificateReminderType
	{
		[Description("Certificate Renewal")]
		CertificateRenewal = 0,
		Service = 1,
		Maintenance = 2,
		Call = 3
	}
}
