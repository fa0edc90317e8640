/*
 * Abstract base for accounting provider errors. It exposes the standard Exception constructors so
 * subclasses can pass a message, inner exception or serialized state through.
 */
using System;
using System.Runtime.Serialization;

namespace Garrora.Accounting
{
    [Serializable]
    public abstract class AccountingProviderException : Exception
    {
        public AccountingProviderException()
        {
        }

        public AccountingProviderException(string message) : base(message)
        {
        }

        public AccountingProviderException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data, restoring the base Exception fields.
        /// </summary>
        protected AccountingProviderException(SerializationInfo info,StreamingContext context) : base(info, context)
        {
        }
    }
}
