/*
 * One option of a tracking category, with an id, name and status that only code in this assembly
 * can set.
 */
using Garrora.Accounting.Providers.XeroShared;
using System;
using Xero.Api.Core.Model;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class XeroTrackingOption : IXeroTrackingOption
	{
		public Guid? Id { get; internal set; }

		public string Name { get; internal set; }

		public string Status { get; internal set; }
	}
}
