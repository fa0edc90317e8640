/*
 * Public exception for Sage errors; constructors forward the message and optional inner exception
 * to AccountingProviderException.
 */
using System;

namespace Garrora.Accounting
{
	public class SageException : AccountingProviderException
	{
		public SageException(string message) : base(message)
		{
		}

		public SageException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
