using Garrora.Accounting.Providers.Xero.Interfaces;
using System;
using System.Collections.Generic;
using Xero.Api.Infrastructure.Model;

namespace Garrora.Accounting.Providers.Xero.Models
{
	/// <summary>
	/// Outcome of a Post call. Depending on which constructor was used, ValidationErrors or
	/// Warnings can be null.
	/// </summary>
	public class XeroPostFeedback
	{
		#region Object enums

		public enum eXeroPostStatus
		{
			Success,
			ValidationErrors,
			Unauthorised,
			Exception
		}

		#endregion

		#region Public properties

		public eXeroPostStatus PostStatus { get; private set; }
		public List<string> ValidationErrors { get; private set; }
		public List<string> Warnings { get; private set; }
		/// <summary>
		/// Success results get an empty Message, not null.
		/// </summary>
		public string Message { get; private set; }

		// For the benefit of the client code - to allow the record they're trying to post to update something 
		// such as its ID/GUID (newly written to the destination software):
		public Guid PostedItemId { get; set; }

		#endregion


		#region Constructors

		/// <summary>
		/// Status only
		/// </summary>
		/// <param name="status"></param>
		public XeroPostFeedback(eXeroPostStatus status)
			: this(status, string.Empty, new List<string>(), new List<string>(), false)
		{ }

		/// <summary>
		/// Status + Message
		/// </summary>
		/// <param name="status"></param>
		/// <param name="message"></param>
		public XeroPostFeedback(eXeroPostStatus status, string message)
			: this(status, message, new List<string>(), new List<string>(), false)
		{ }

		/// <summary>
		/// Status + Message + Validation Errors
		/// </summary>
		/// <param name="status"></param>
		/// <param name="message"></param>
		/// <param name="validationErrors"></param>
		public XeroPostFeedback(eXeroPostStatus status, string message, List<ValidationError> validationErrors)
			: this(status, message, (validationErrors ?? new List<ValidationError>()).ConvertAll<string>((v) => { return v.Message; }), null, false)
		{ }

		/// <summary>
		/// Status + Message + Warnings
		/// </summary>
		/// <param name="status"></param>
		/// <param name="message"></param>
		/// <param name="warnings"></param>
		public XeroPostFeedback(eXeroPostStatus status, string message, List<Warning> warnings)
			: this(status, message, null, (warnings ?? new List<Warning>()).ConvertAll<string>((v) => { return v.Message; }), false)
		{ }

		/// <summary>
		/// Status + Message + Validation Errors + Warnings
		/// (using the useless bool to allow us to differentiate signatures)
		/// </summary>
		/// <param name="status"></param>
		/// <param name="message"></param>
		/// <param name="validationErrors"></param>
		/// <param name="warnings"></param>
		public XeroPostFeedback(eXeroPostStatus status, string message, List<string> validationErrors, List<string> warnings, bool justToMakeTheSignaturesDifferentJeez)
		{
			// Guid.Empty means no item Id was recorded; set PostedItemId after construction.
			PostedItemId = Guid.Empty;

			PostStatus = status;
			Message = message;
			ValidationErrors = validationErrors;
			Warnings = warnings;
		}

		#endregion
	}
}
