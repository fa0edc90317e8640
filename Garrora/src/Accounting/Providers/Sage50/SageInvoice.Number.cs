/*
 * Exposes the invoice number as the Number property, reading and writing InvoiceNumber directly.
 */
using Garrora.Accounting.Interfaces;
using System.Runtime.Serialization.Json;

namespace Garrora.Accounting.Providers.Sage50
{
	public partial class SageInvoice : IInvoice, IStringNumbered
	{
		#region IInvoice Members

		/// <summary>
		/// Neither accessor adds any checks of its own.
		/// </summary>
		public string Number
		{
			get
			{
				return InvoiceNumber;
			}
			set
			{
				InvoiceNumber = value;
			}
		}

		#endregion
	}
}
