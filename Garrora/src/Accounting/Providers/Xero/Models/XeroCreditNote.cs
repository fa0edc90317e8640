using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Xero.Helpers;
using Garrora.Accounting.Providers.Xero.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Core;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;
using Xero.Api.Infrastructure.Exceptions;
using Garrora.Accounting.Providers.XeroShared;

namespace Garrora.Accounting.Providers.Xero.Models
{
	/// <summary>
	/// Credit note sent to Xero. Post and GetAsPopulatedApiCreditNote both need Api to be set.
	/// </summary>
	public class XeroCreditNote : IXeroOrderDoc, IInvoice, IStringNumbered, IXeroCreditNote
	{
		#region IXeroCreditNote properties

		public IXeroCoreApi Api { get; set; }
		
		public double CarriageNet { get; set; }

		public string CarriageNominalCode { get; set; }

		public string CarriageNominalCode_CC { get; set; }

		public string CarriageNominalCode_Dept { get; set; }

		public double CarriageTax { get; set; }

		public string CarriageTaxCode { get; set; }

		public double CarriageForeignNetAmount { get; set; }

		public double CarriageForeignTaxAmount { get; set; }

		public string CustomerTelephone { get; set; }

		public string CustomerOrderNumber { get; set; }

		public Address InvoiceAddress { get; set; }

		public Address DeliveryAddress { get; set; }

		public string GlobalTaxCode { get; set; }

		public string GlobalNominalCode { get; set; }

		public string GlobalDetails { get; set; }

		/// <summary>
		/// Alias for Date; both properties read and write the same value.
		/// </summary>
		public DateTime InvoiceDate
		{
			get { return Date; }
			set { Date = value; }
		}

		public string InvoiceNumber { get; set; }

		public InvoiceType InvoiceType { get; set; }

		public TransactionType PaymentType { get; set; }

		public LedgerType LedgerType { get; set; }

		public string Name { get; set; }

		public string Notes1 { get; set; }

		public string Notes2 { get; set; }

		public string Notes3 { get; set; }

		public string PaymentRef { get; set; }

		public string Prefix { get; set; }

		public string TakenBy { get; set; }

		public string AccountRef { get; set; }

		public Guid? ContactId { get; set; }

		public string ContactName { get; set; }

		public DateTime Date { get; set; }

		public string ForeignCurrencyCode { get; set; }

		public double? ForeignRate { get; set; }

		/// <summary>
		/// Alias for LineItems, so setting either one replaces the same list.
		/// </summary>
		public List<InvoiceItem> Items { get { return LineItems; } set { LineItems = value; } }

		public string Number { get; set; }

		public string OrderNumber { get; set; }

		public Guid Id { get; set; }

		/// <summary>
		/// The type of the CreditNote. You can use the following types on update:
		/// ACCPAYCREDIT - A credit note on an Accounts Payable bill.
		/// ACCRECCREDIT - A credit note on an Accounts Reveivable invoice.
		/// </summary>
		public CreditNoteType Type { get; set; }

		/// <summary>
		/// The reference number that will be persisted to the credit note
		/// When working with NZ IRD GST tax, this field is used to populate the 'IRD no. or Vendor no:' field
		///   shown in the Xero GUI
		/// When working with some tax scenarios and certain business types, this field is the must be provided for 
		///   the creation of a credit note
		/// </summary>
		public string Reference { get; set; }

		/// <summary>
		/// When a CreditNote is returned by a GET the value of this might give you certainty as to whether it has been emailed or not.
		///  > true - if the credit note has previously been sent to a contact.
		/// This field cannot be set when using a PUT to modify a credit note.
		/// </summary>
		public bool? SentToContact { get; set; }

		/// <summary>
		/// This element is only used to return the total that have been applied toward invoices from the credit notes.
		/// </summary>
		public decimal AppliedAmount { get; set; }

		/// <summary>
		/// Only returned for accounts receivable credit notes, otherwise zero.
		/// </summary>
		public decimal RemainingCredit { get; set; }

		/// <summary>
		/// This element is only used to return the Xero Currency Rate for a credit note. This 
		/// currency rate is always represented in 'reverse currency rate' 
		/// where the currency rate represents the conversion rate between the 
		/// foreign currency + the transaction currency - 
		/// for example, [AUD] -> [USD] = 90 / 100
		/// [AUD] -> [NZD] = 1000 / 10
		/// </summary>
		public decimal CurrencyRate { get; set; }
		
		/// <summary>
		/// Date invoice is due, this takes the format YYYY-MM-DD
		/// Only returned on Invoices and Credit Notes
		/// e.g. - 2011-01-26
		/// </summary>
		public DateTime? DueDate { get; set; }

		/// <summary>
		/// The Xero assigned identfier for the branding theme that will be used when invoice is shown in the UI
		/// Only returned on Invoices and Credit Notes
		/// </summary>
		public Guid BrandingThemeId { get; set; }

		/// <summary>
		/// See invoice statuses
		/// </summary>
		public Garrora.Accounting.Providers.Xero.Enums.CreditNoteStatus Status { get; set; }

		/// <summary>
		/// Line amounts on an invoice are either exclusive of tax (NONE) or inclusive of tax (INCLUSIVE). Exclusive is the default value.
		/// </summary>
		public global::Xero.Api.Core.Model.Types.LineAmountType LineAmountTypes { get; set; }

		/// <summary>
		/// Subtotal of the credit note excluding taxes.
		/// Only returned on the GETs
		/// </summary>
		public decimal? SubTotal { get; set; }

		/// <summary>
		/// Total tax on the credit note.
		/// Only returned on the GETs
		/// </summary>
		public decimal? TotalTax { get; set; }

		/// <summary>
		/// Total of the credit note tax inclusive 
		/// </summary>
		public decimal? Total { get; set; }

		/// <summary>
		/// The currency that invoice has been raised in (see Alpha Currency Codes 
		/// Only returned on the GETs
		/// </summary>
		public string CurrencyCode { get; set; }

		/// <summary>
		/// boolean to indicate if a credit note has an attachment 
		/// Only returned on the GETs
		/// </summary>
		public bool? HasAttachments { get; set; }
	
		/// <summary>
		/// Date the invoice was fully paid.
		/// </summary>
		public DateTime FullyPaidOnDate { get; set; }

		/// <summary>
		/// See LineItems
		/// </summary>
		public List<InvoiceItem> LineItems { get; set; }

		/// <summary>
		/// See Allocations
		/// </summary>
		public List<CreditNoteAllocation> Allocations { get; set; }

		#endregion


		#region Constructor(s)

		public XeroCreditNote(IXeroCoreApi api)
		{
			Api = api;

			InvoiceAddress = new Address();
			DeliveryAddress = new Address();
			// Through the Items alias this sets LineItems; Allocations stays null.
			Items = new List<InvoiceItem>();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Creates the credit note in Xero. On success it copies the returned Id and Number onto
		/// this object and reports the Id as PostedItemId. API failures come back as feedback and
		/// are not thrown; only a missing Api throws.
		/// </summary>
		public XeroPostFeedback Post(XeroAccountsProvider xap, XeroInvoiceStatus status)
		{
			if (Api == null)
			{
				throw new NullReferenceException("You must set the Api property before using this method");
			}

			// Built outside the try block, so an exception raised while populating fields reaches
			// the caller instead of being turned into feedback.
			CreditNote creditNote = _GetPopulatedXeroCreditNote(xap, status);

			try
			{
				CreditNote response = Api.CreditNotes.Create(creditNote);

				this.Id = response.Id;
				this.Number = response.Number;

				return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success)
				{
					PostedItemId = this.Id
				};
			}
			catch (ValidationException vex)
			{
				return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.ValidationErrors, vex.Message, vex.ValidationErrors);
			}
			catch (UnauthorizedException uae)
			{
				return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Unauthorised, uae.Message);
			}
			catch (Exception ex)
			{
				return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex.Message);
			}
		}

		public CreditNote GetAsPopulatedApiCreditNote(XeroAccountsProvider xap, XeroInvoiceStatus status)
		{
			return _GetPopulatedXeroCreditNote(xap, status);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The type-specific fields are set first, and the shared helper then fills the common
		/// fields on that same object and returns it.
		/// </summary>
		private CreditNote _GetPopulatedXeroCreditNote(XeroAccountsProvider xap, XeroInvoiceStatus status)
		{
			CreditNote apiCreditNote = _PopulateSpecific(new CreditNote(), status);
			XeroHelper xeroHelper = new XeroHelper(Api);

			return (CreditNote)xeroHelper.PopulateCommonFields<XeroCreditNote>(xap, apiCreditNote, this);
		}

		private CreditNote _PopulateSpecific(global::Xero.Api.Core.Model.CreditNote apiInvoice, XeroInvoiceStatus status)
		{
			apiInvoice.Type = Type;
			apiInvoice.DueDate = DueDate;
			apiInvoice.Number = InvoiceNumber;
			// OrderNumber becomes the Xero Reference; the Reference property on this class is not
			// sent.
			apiInvoice.Reference = OrderNumber;

			// Status
			if (status == XeroInvoiceStatus.Draft)
			{
				apiInvoice.Status = global::Xero.Api.Core.Model.Status.InvoiceStatus.Draft;
			}
			else if (status == XeroInvoiceStatus.Submitted)
			{
				apiInvoice.Status = global::Xero.Api.Core.Model.Status.InvoiceStatus.Submitted;
			}
			else if (status == XeroInvoiceStatus.Authorised)
			{
				apiInvoice.Status = global::Xero.Api.Core.Model.Status.InvoiceStatus.Authorised;
			}

			return apiInvoice;
		}

		#endregion
	}
}
