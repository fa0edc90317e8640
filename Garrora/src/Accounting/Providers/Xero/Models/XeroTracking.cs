/*
 * A tracking category with its options; every setter is internal, so only code in this assembly
 * can fill it in.
 */
using Garrora.Accounting.Providers.XeroShared;
using System;
using System.Collections.Generic;
using Xero.Api.Core.Model;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class XeroTracking : IXeroTracking
	{
		public Guid? Id { get; internal set; }

		public string Name { get; internal set; }

		public string Status { get; internal set; }

		public string Option { get; internal set; }

		/// <summary>
		/// Options is typed by interface, so it can hold any IXeroTrackingOption implementation.
		/// </summary>
		public List<IXeroTrackingOption> Options { get; internal set; }
	}
}
