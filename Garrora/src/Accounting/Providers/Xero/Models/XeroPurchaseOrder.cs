/*
 * Turns a purchase order held in local fields into a Xero Core API PurchaseOrder and posts it. A
 * type-specific step sets the delivery date, reference, delivery address text and status on a new
 * API order. XeroHelper.PopulateCommonFields then fills the shared fields and returns the object,
 * which is cast back to PurchaseOrder. Post builds the order outside its try block, calls
 * Api.PurchaseOrders.Create and copies the returned number into OrderNumber. Service failures
 * become XeroPostFeedback, with validation errors kept as a separate list. Api must be set before
 * building or posting.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Xero.Helpers;
using Garrora.Accounting.Providers.Xero.Interfaces;
using Garrora.Accounting.Providers.XeroShared;
using System;
using System.Collections.Generic;
using System.Text;
using Xero.Api.Core;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using Xero.Api.Infrastructure.Exceptions;

namespace Garrora.Accounting.Providers.Xero.Models
{
	/// <summary>
	/// Purchase order sent to Xero. Date and OrderDate share one value, and so do Number and
	/// OrderNumber.
	/// </summary>
	public class XeroPurchaseOrder : IPurchaseOrder, IStringNumbered, IXeroOrderDoc, IXeroPurchaseOrder
	{
		#region Public properties

		/// <summary>
		/// Handed to XeroHelper while building and used for the create call; Post throws if it is
		/// null.
		/// </summary>
		public IXeroCoreApi Api { get; set; }
		public string AccountRef { get; set; }
		public Address Address { get; set; }
		public double CarriageNet { get; set; }
		public string CarriageNominalCode { get; set; }
		public double CarriageTax { get; set; }
		public string CarriageTaxCode { get; set; }
		public string ContactName { get; set; }
		public Guid? ContactId { get; set; }
		public Address DeliveryAddress { get; set; }
		public string ForeignCurrencyCode { get; set; }
		public double? ForeignRate { get; set; }
		public string InvoiceRef { get; set; }
		public List<InvoiceItem> Items { get; set; }
		public string Name { get; set; }
		public string Notes1 { get; set; }
		public string Notes2 { get; set; }
		public string Notes3 { get; set; }
		public DateTime DeliveryDate { get; set; }
		public DateTime OrderDate { get; set; }
		public DateTime Date
		{
			get
			{
				return OrderDate;
			}

			set
			{
				OrderDate = value;
			}
		}
		public string CustomerOrderNumber { get; set; }
		public string OrderNumber { get; set; }
		public string Number
		{
			get
			{
				return OrderNumber;
			}

			set
			{
				OrderNumber = value;
			}
		}
		public string SupplierOrderNumber { get; set; }
		public string SupplierTelephone { get; set; }
		public string TakenBy { get; set; }
		public double TotalTax { get; set; }

		#endregion

		#region Constructor(s)

		/// <summary>
		/// DeliveryAddress starts empty, so _PopulateSpecific sends an empty address text. If it is
		/// set to null later, the API order's DeliveryAddress is left unset.
		/// </summary>
		public XeroPurchaseOrder(IXeroCoreApi api)
		{
			Api = api;

			Address = new Address();
			DeliveryAddress = new Address();
			Items = new List<InvoiceItem>();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Creates the purchase order and copies the returned number back. PostedItemId stays
		/// Guid.Empty.
		/// </summary>
		public XeroPostFeedback Post(XeroAccountsProvider xap, XeroPurchaseOrderStatus status)
		{
			// Checked first because building the order passes Api to XeroHelper.
			if (Api == null)
			{
				throw new NullReferenceException("You must set the Api property before using this method");
			}

			// Built before the try, so errors while populating reach the caller instead of
			// becoming feedback.
			PurchaseOrder xeroPurchaseOrder = _GetPopulatedXeroPurchaseOrder(xap, status);

			try
			{
				PurchaseOrder response = Api.PurchaseOrders.Create(xeroPurchaseOrder);

				// Through the Number alias, both OrderNumber and Number now hold the number from
				// the response.
				this.OrderNumber = response.Number;

				return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success);
			}
			catch (ValidationException vex)
			{
				// Validation feedback carries the itemised errors as well as the message. The
				// catches run from most specific to the general Exception, so that order must be
				// kept.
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
		public PurchaseOrder GetAsPopulatedApiPurchaseOrder(XeroAccountsProvider xap, XeroPurchaseOrderStatus status)
		{
			return _GetPopulatedXeroPurchaseOrder(xap, status);
		}

		#endregion

		#region Private methods
		private global::Xero.Api.Core.Model.PurchaseOrder _GetPopulatedXeroPurchaseOrder(XeroAccountsProvider xap, XeroPurchaseOrderStatus status)
		{
			// Specific fields are set first, then the shared helper works on the same object. The
			// cast back to PurchaseOrder throws if the helper returns another type.
			global::Xero.Api.Core.Model.PurchaseOrder apiPurchaseOrder = _PopulateSpecific(new global::Xero.Api.Core.Model.PurchaseOrder(), status);
			XeroHelper xeroHelper = new XeroHelper(Api);

			return (global::Xero.Api.Core.Model.PurchaseOrder)xeroHelper.PopulateCommonFields<XeroPurchaseOrder>(xap, apiPurchaseOrder, this);
		}

		private global::Xero.Api.Core.Model.PurchaseOrder _PopulateSpecific(global::Xero.Api.Core.Model.PurchaseOrder nativePo, XeroPurchaseOrderStatus status)
		{
			// A DeliveryDate left at default(DateTime), year 1, is sent as no date. For example
			// 0001-01-01 becomes null, while 2011-01-26 is sent unchanged.
			nativePo.DeliveryDate = (DeliveryDate.Year > 1) ? DeliveryDate : (DateTime?)null;
			// InvoiceRef becomes the Xero Reference.
			nativePo.Reference = this.InvoiceRef;

			// A null DeliveryAddress leaves the API field unset. An address whose five lines are
			// all null or empty produces an empty string.
			if (DeliveryAddress != null)
			{
				// Only non-empty lines are joined, one per line with a trailing newline. Lines "1
				// High St", "", "Leeds" give "1 High St\r\nLeeds\r\n".
				StringBuilder deliveryAddress = new StringBuilder();

				// Line1 to Line5 are checked in order, so the joined text keeps that order. Null
				// and empty lines are both skipped.
				if (!string.IsNullOrEmpty(DeliveryAddress.Line1)) { deliveryAddress.AppendLine(DeliveryAddress.Line1); }
				if (!string.IsNullOrEmpty(DeliveryAddress.Line2)) { deliveryAddress.AppendLine(DeliveryAddress.Line2); }
				if (!string.IsNullOrEmpty(DeliveryAddress.Line3)) { deliveryAddress.AppendLine(DeliveryAddress.Line3); }
				if (!string.IsNullOrEmpty(DeliveryAddress.Line4)) { deliveryAddress.AppendLine(DeliveryAddress.Line4); }
				if (!string.IsNullOrEmpty(DeliveryAddress.Line5)) { deliveryAddress.AppendLine(DeliveryAddress.Line5); }

				nativePo.DeliveryAddress = deliveryAddress.ToString();
			}


			// Status
			if (status == XeroPurchaseOrderStatus.Draft)
			{
				// Draft, Submitted, Authorised and Billed are mapped. Any other value leaves
				// Status as the new PurchaseOrder had it.
				nativePo.Status = global::Xero.Api.Core.Model.Status.PurchaseOrderStatus.Draft;
			}
			else if (status == XeroPurchaseOrderStatus.Submitted)
			{
				nativePo.Status = global::Xero.Api.Core.Model.Status.PurchaseOrderStatus.Submitted;
			}
			else if (status == XeroPurchaseOrderStatus.Authorised)
			{
				nativePo.Status = global::Xero.Api.Core.Model.Status.PurchaseOrderStatus.Authorised;
			}
			else if (status == XeroPurchaseOrderStatus.Billed)
			{
				nativePo.Status = global::Xero.Api.Core.Model.Status.PurchaseOrderStatus.Billed;
			}

			// The object passed in is returned after being changed, not a copy.
			return nativePo;
		}
		#endregion
	}
}
