/*
 * Serializable accounting-provider exception that only passes a message to its base.
 */
using System;
namespace Garrora.Accounting.Providers.Xero.Exceptions
{
    [Serializable()]
    public class XPNotSetUpException : AccountingProviderException
    {
        public XPNotSetUpException(string message) : base(message) { }
    }
}
