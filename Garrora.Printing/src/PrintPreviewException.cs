/*
 * Defines an assembly-internal exception that carries a message and an optional inner exception,
 * all passed unchanged to the base Exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Garrora.Printing
{
    [Serializable]
    class PrintPreviewException : Exception
    {
        public PrintPreviewException()
        {
        }

        public PrintPreviewException(string message) : base(message)
        {
        }

        public PrintPreviewException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Called by binary serialization to rebuild the exception from stored data; it works
        /// together with the Serializable attribute.
        /// </summary>
        protected PrintPreviewException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
