/*
 * Turns a sales or purchase invoice held in local fields into a Xero Core API invoice and posts
 * it. A type-specific step sets the receivable or payable type, due date, number, reference and
 * status on a new API invoice. XeroHelper.PopulateCommonFields then fills the fields shared with
 * other order documents, and its result is cast back to an invoice. Post builds that object, calls
 * Api.Invoices.Create and writes the returned number into InvoiceNumber. Validation, authorisation
 * and other service failures come back as XeroPostFeedback rather than exceptions. Api must be set
 * first, since both building and posting use it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Xero.Api.Core;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using System.Xml.Serialization;
using System.IO;
using Xero.Api.Infrastructure.Model;
using Xero.Api.Infrastructure;
using Xero.Api.Infrastructure.Interfaces;
using Xero.Api.Infrastructure.OAuth;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Xero.Interfaces;
using Xero.Api.Core.Model.Types;
using Xero.Api.Infrastructure.Exceptions;
using Garrora.Accounting.Providers.Xero.Helpers;
using Garrora.Accounting.Providers.XeroShared;

namespace Garrora.Accounting.Providers.Xero.Models
{
	/// <summary>
	/// Sales or purchase invoice sent to Xero. Date and InvoiceDate share one value, and so do
	/// Number and InvoiceNumber.
	/// </summary>
	public class XeroInvoice : IInvoice, IStringNumbered, IXeroOrderDoc, IXeroInvoice
	{
		#region Public properties

		/// <summary>
		/// Used by building, where it is handed to XeroHelper, and by posting; Post throws if it is
		/// null.
		/// </summary>
		public IXeroCoreApi Api { get; set; }
		public string AccountRef { get; set; }
		public double CarriageForeignNetAmount { get; set; }
		public double CarriageForeignTaxAmount { get; set; }
		public double CarriageNet { get; set; }
		public string CarriageNominalCode { get; set; }
		public string CarriageNominalCode_CC { get; set; }
		public string CarriageNominalCode_Dept { get; set; }
		public double CarriageTax { get; set; }
		public string CarriageTaxCode { get; set; }
		public string ContactName { get; set; }
		public Guid? ContactId { get; set; }
		public string CustomerOrderNumber { get; set; }
		public string CustomerTelephone { get; set; }
		public Address DeliveryAddress { get; set; }
		public string ForeignCurrencyCode { get; set; }
		public double? ForeignRate { get; set; }
		public string GlobalDetails { get; set; }
		public string GlobalNominalCode { get; set; }
		public string GlobalTaxCode { get; set; }
		public Address InvoiceAddress { get; set; }
		public DateTime InvoiceDate { get; set; }
		public DateTime Date
		{
			get
			{
				return InvoiceDate;
			}

			set
			{
				InvoiceDate = value;
			}
		}
		public DateTime? DueDate { get; set; }
		public string InvoiceNumber { get; set; }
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
		public InvoiceType InvoiceType { get; set; }
		public List<InvoiceItem> Items { get; set; }
		public LedgerType LedgerType { get; set; }
		public string Name { get; set; }
		public string Notes1 { get; set; }
		public string Notes2 { get; set; }
		public string Notes3 { get; set; }
		public string OrderNumber { get; set; }
		public string PaymentRef { get; set; }
		public TransactionType PaymentType { get; set; }
		public string Prefix { get; set; }
		public string TakenBy { get; set; }

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Api may be null here, but Post then throws. The addresses and the item list start as
		/// empty objects rather than null.
		/// </summary>
		public XeroInvoice(IXeroCoreApi api)
		{
			Api = api;

			InvoiceAddress = new Address();
			DeliveryAddress = new Address();
			Items = new List<InvoiceItem>();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Creates the invoice in Xero and copies the returned number back. PostedItemId stays
		/// Guid.Empty and the Xero Id is not kept.
		/// </summary>
		public XeroPostFeedback Post(XeroAccountsProvider xap, XeroInvoiceStatus status)
		{
			// Checked before building, because _GetPopulatedApiInvoice passes Api to XeroHelper.
			if (Api == null)
			{
				throw new NullReferenceException("You must set the Api property before using this method");
			}

			// Built outside the try block, so a failure while populating fields is thrown to the
			// caller rather than reported as feedback.
			global::Xero.Api.Core.Model.Invoice xeroInvoice = _GetPopulatedApiInvoice(xap, status);

			try
			{
				// Create returns the saved invoice. Its Number replaces ours, so a caller reading
				// InvoiceNumber or Number afterwards sees the number from the response.
				global::Xero.Api.Core.Model.Invoice response = Api.Invoices.Create(xeroInvoice);

				this.InvoiceNumber = response.Number;

				return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success);
			}
			catch (ValidationException vex)
			{
				// Validation feedback keeps the service's itemised errors alongside the message,
				// while the other two cases keep only the message. The specific catches come
				// before the general Exception catch, which would otherwise take them.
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

		/// <summary>
		/// Returns the object Post would send, without creating it in Xero.
		/// </summary>
		public global::Xero.Api.Core.Model.Invoice GetAsPopulatedApiInvoice(XeroAccountsProvider xap, XeroInvoiceStatus status)
		{
			return _GetPopulatedApiInvoice(xap, status);
		}

		#endregion

		#region Private methods

		private global::Xero.Api.Core.Model.Invoice _GetPopulatedApiInvoice(XeroAccountsProvider xap, XeroInvoiceStatus status)
		{
			// Specific fields are set first, and the same object is then handed to the
			// common-field helper. The cast back to Invoice throws if the helper returns another
			// type.
			global::Xero.Api.Core.Model.Invoice apiInvoice = _PopulateSpecific(new global::Xero.Api.Core.Model.Invoice(), status);
			XeroHelper xeroHelper = new XeroHelper(Api);

			return (global::Xero.Api.Core.Model.Invoice)xeroHelper.PopulateCommonFields<XeroInvoice>(xap, apiInvoice, this);
		}

		private global::Xero.Api.Core.Model.Invoice _PopulateSpecific(global::Xero.Api.Core.Model.Invoice nativeInvoice, XeroInvoiceStatus status)
		{
			// Type
			switch (InvoiceType)
			{
				// Every sales invoice and quotation type becomes AccountsReceivable.
				// PurchaseInvoice and any type not listed become AccountsPayable. For example,
				// SopQuote gives receivable, while an unlisted value gives payable.
				case InvoiceType.ProductInvoice:
				case InvoiceType.SopInvoice:
				case InvoiceType.ServiceInvoice:
				case InvoiceType.ProductQuotation:
				case InvoiceType.ServiceQuotation:
				case InvoiceType.SopQuote:
					nativeInvoice.Type = global::Xero.Api.Core.Model.Types.InvoiceType.AccountsReceivable;
					break;

				case InvoiceType.PurchaseInvoice:
					nativeInvoice.Type = global::Xero.Api.Core.Model.Types.InvoiceType.AccountsPayable;
					break;

				default:
					nativeInvoice.Type = global::Xero.Api.Core.Model.Types.InvoiceType.AccountsPayable;
					break;
			}
			// A null DueDate is passed on as null. InvoiceNumber is sent as it stands, and after a
			// successful Post it is replaced by the number in the response.
			nativeInvoice.DueDate = DueDate;
			nativeInvoice.Number = InvoiceNumber;
			// OrderNumber is sent as the Xero Reference.
			nativeInvoice.Reference = OrderNumber;

			// Status
			if (status == XeroInvoiceStatus.Draft)
			{
				// Only Draft, Submitted and Authorised set Status. Any other value leaves Status
				// as the new Invoice had it.
				nativeInvoice.Status = global::Xero.Api.Core.Model.Status.InvoiceStatus.Draft;
			}
			else if (status == XeroInvoiceStatus.Submitted)
			{
				nativeInvoice.Status = global::Xero.Api.Core.Model.Status.InvoiceStatus.Submitted;
			}
			else if (status == XeroInvoiceStatus.Authorised)
			{
				nativeInvoice.Status = global::Xero.Api.Core.Model.Status.InvoiceStatus.Authorised;
			}

			// Returns the same object it was given, now changed, not a copy.
			return nativeInvoice;
		}

		#endregion
	}
}
