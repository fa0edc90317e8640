/*
 * A plain settable implementation of the Xero library's IAddress, with a type, four address lines,
 * locality fields and an attention-to name; XeroOrganisation.Addresses holds a list of these.
 */
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Types;

namespace Garrora.Accounting.Providers.Xero.Models
{
  public class XeroAddress : IAddress
	{
		public AddressType AddressType { get; set; }

		public string AddressLine1 { get; set; }

		public string AddressLine2 { get; set; }

		public string AddressLine3 { get; set; }

		public string AddressLine4 { get; set; }

		public string City { get; set; }

		public string Region { get; set; }

		public string PostalCode { get; set; }

		public string Country { get; set; }

		public string AttentionTo { get; set; }
	}
}
