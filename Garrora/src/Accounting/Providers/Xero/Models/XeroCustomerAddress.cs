/*
 * Inherits every business-address property unchanged and only adds the ICustomerAddress interface.
 */
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class XeroCustomerAddress : XeroBusinessAddress, ICustomerAddress
	{
	}
}
