/*
 * Internal exception for QB errors; both constructors pass the message and any inner exception
 * straight to AccountingProviderException.
 */
using System;

namespace Garrora.Accounting
{
	internal class QBException : AccountingProviderException
	{
		public QBException(string message) : base(message)
		{
		}

		public QBException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
