using System;
using Garrora.Accounting.Providers.Xero.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
	/// <summary>
	/// Represents an allocation to a credit note
	/// This is required for creation of a credit note (v1.3)
	/// </summary>
	public class CreditNoteAllocation
	{
		#region Public properties

		/// <summary>
		/// The Xero assigned identfier for the invoice the credit note has been placed against
		/// </summary>
		private Guid InvoiceId { get; set; }

		/// <summary>
		/// The monetary amount of the allocation
		/// </summary>
		private decimal AppliedAmount { get; set; }

		/// <summary>
		/// The date which this allocation occurred, this takes the format YYYY-MM-DD
		/// e.g. - 2011-01-26
		/// </summary>
		private DateTime? Date { get; set; }


		#endregion
	}
}
