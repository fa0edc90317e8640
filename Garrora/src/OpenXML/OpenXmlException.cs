/*
 * Pairs an exception message with an eOpenXMLExceptionType value, which the constructor stores for
 * callers to read.
 */
using System;

namespace Garrora.OpenXML
{
    /// <summary>
    /// Exception thrown in OpenXML operations
    /// </summary>
    public class OpenXmlException: Exception
    {
        public OpenXmlException(eOpenXMLExceptionType type, string message): base(message)
        {
            OpenXMLExceptionType = type;
        }

        /// <summary>
        /// Only the constructor sets this, so it cannot change outside the class.
        /// </summary>
        public eOpenXMLExceptionType OpenXMLExceptionType { get; private set; }
    }
}
