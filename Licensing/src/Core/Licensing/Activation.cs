using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Management;    // Needs a reference to 'System.Management.dll'


namespace Core.Licensing
{
    /// <summary>
    /// Members of Errors take implicit values from 0 in declaration order, so inserting or
    /// reordering one changes their numbers.
    /// </summary>
    public partial class Activation
    {

        /// <summary>
        /// Errors
        /// </summary>  
        public enum Errors
        {
            /// <summary>
            /// The product code is not valid somehow
            /// </summary> 
            InvalidProductCode,
            /// <summary>
            /// The XML file is not well formed
            /// </summary>
            InvalidXML,
            /// <summary>
            /// The file specified could not be found
            /// </summary>
            CannotFindFile,
            /// <summary>
            /// The activation code did not match the version
            /// </summary>
            VersionNotAuthorized,
            /// <summary>
            /// No activation info supplied
            /// </summary>
            NoActivationInfoSupplied,
            /// <summary>
            /// The code is of the wrong length
            /// </summary>
            CodeWrongLength,
            /// <summary>
            /// The demo has expired
            /// </summary>
            DemoExpired,
            /// <summary>
            /// The licensed version is not valid at the current time
            /// </summary>
            ActivationPeriodExpired,
            /// <summary>
            /// The license has expired
            /// </summary>
            Expired,
            /// <summary>
            /// No error
            /// </summary>
            eNone,
            /// <summary>
            /// The config file is not valid
            /// </summary>
            InvalidConfigFile,
            /// <summary>
            /// The caller's own reason, given in the message
            /// </summary>
            CustomError,
            /// <summary>
            /// The product code was not issued to this company name
            /// </summary>
            activationText,
            /// <summary>
            /// The product code cannot be read
            /// </summary>
            productCode,
            /// <summary>
            /// The serial number was not found
            /// </summary>
            serialNumberNotFound,
            // The names the loaders test for the same errors: one value each, as their catch
            // blocks show (the config file's messages, the no-key fallback).
            /// <summary>
            /// No product code is stored in the config file
            /// </summary>
            eNoActivationKey = NoActivationInfoSupplied,
            /// <summary>
            /// The config file that holds the product code is missing
            /// </summary>
            eMissingConfigFile = CannotFindFile,
            NoConfigFile = CannotFindFile,
            /// <summary>
            /// The config file that holds the product code is not well formed: its data is invalid
            /// </summary>
            eInvalidConfigFile = InvalidXML,
            Corrupt = InvalidXML
        }
    }

    /// <summary>
    /// Only a container; the exception is referenced as Exceptions.ActivationException.
    /// </summary>
    public class Exceptions
    {
        public Exceptions()
        {
        }

        /// <summary>
        /// Main exception class
        /// </summary> 
        [Serializable] public class ActivationException : ApplicationException
        {
            private Activation.Errors _error;
            /// <summary>
            /// Error code
            /// </summary> 
            public Activation.Errors Error
            {
                get { return _error; }
                set { _error = value; }
            }

            /// <summary>
            /// Activation expiry date
            /// </summary> 
            public DateTime? ExpiryDate { get; private set; }

            #region Constructors
            /// <summary>
            /// Leaves Error at InvalidProductCode, the zero value, and ExpiryDate null.
            /// </summary>
            public ActivationException() : base()
            {
            }
            /// <summary>
            /// Leaves Error at InvalidProductCode, the zero value, and ExpiryDate null.
            /// </summary>
            public ActivationException(string message) : base(message)
            {
            }
            /// <summary>
            /// Omitting expiryDate passes null; the inner exception is always null here.
            /// </summary>
            public ActivationException(string message, Activation.Errors error, DateTime? expiryDate = null) : this(message, error, expiryDate, null)
            {
            }
            /// <summary>
            /// ExpiryDate can only be set here, while Error stays writable after construction.
            /// </summary>
            public ActivationException(string message, Activation.Errors error, DateTime? expiryDate, Exception inner) : base(message, inner)
            {
                _error = error;
                ExpiryDate = expiryDate;
            }
            /// <summary>
            /// Used when a serialized instance is read back.
            /// </summary>
            protected ActivationException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
            #endregion
        }
    }
}
