/*
 * A property bag for a business contact in IBusinessAddress form, with an Address and its type
 * plus contact, reference, tax and phone details, and no behaviour of its own.
 */
using System;
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class XeroBusinessAddress : IBusinessAddress
	{
		#region Public properties

		/// <summary>
		/// Guid is a nullable Guid and Id a string, and nothing here keeps the two in step.
		/// </summary>
		public Guid? Guid { get; set; }
		public Address Address { get; set; }
		public Address.AddressType AddressType { get; set; }
		public string ContactName { get; set; }
		public string Country { get; set; }
		public string CountryCode { get; set; }
		public string CustomerRef { get; set; }
		public string Description { get; set; }
		public string Email { get; set; }
		public string Fax { get; set; }
		public string Id { get; set; }
		public string Name { get; set; }
		public string Notes { get; set; }
		public string Role { get; set; }
		public string TaxCode { get; set; }
		public string Telephone { get; set; }
		public string Telephone2 { get; set; }
		public string VatNumber { get; set; }

		#endregion
	}
}
