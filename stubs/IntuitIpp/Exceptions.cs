// Stand-in for the Intuit IPP .NET SDK v3: the exceptions its services raise (see Services.cs).
using System.Collections.Generic;

namespace Intuit.Ipp.Exception
{
    public class IdsError
    {
        public IdsError(string message, string errorCode, string element, string detail)
        {
            Message = message;
            ErrorCode = errorCode;
            Element = element;
            Detail = detail;
        }

        public string Message { get; private set; }
        public string ErrorCode { get; private set; }
        public string Element { get; private set; }
        public string Detail { get; private set; }
    }

    public class IdsException : System.Exception
    {
        public IdsException(string errorMessage) : base(errorMessage) { }
        public IdsException(string errorMessage, System.Exception innerException) : base(errorMessage, innerException) { }
        public IdsException(string errorMessage, string errorCode, string source) : base(errorMessage) { ErrorCode = errorCode; Source = source; }

        public string ErrorCode { get; private set; }

        /// <summary>A request the service turned down: an IdsException whose inner ValidationException lists each fault.</summary>
        internal static IdsException Validation(List<string> faults)
        {
            // Every fault gets the code 6000 and no element here, whatever its kind; the
            // QuickBooks Online service reports different codes for different kinds of fault.
            List<IdsError> errors = faults.ConvertAll(f => new IdsError("ValidationFault", "6000", null, f));
            return new IdsException("ValidationException was thrown.", new ValidationException(errors));
        }
    }

    public class ValidationException : IdsException
    {
        public ValidationException(List<IdsError> innerExceptions) : base("ValidationException was thrown.")
        {
            InnerExceptions = innerExceptions;
        }

        public List<IdsError> InnerExceptions { get; private set; }
    }

    public class InvalidTokenException : IdsException
    {
        public InvalidTokenException(string errorMessage, string errorCode) : base(errorMessage, errorCode, null) { }
    }

    public class ThrottleExceededException : IdsException
    {
        public ThrottleExceededException(string errorMessage) : base(errorMessage) { }
    }

    public class ServiceException : IdsException
    {
        public ServiceException(string errorMessage) : base(errorMessage) { }
    }

    public class ServerTooBusyException : IdsException
    {
        public ServerTooBusyException(string errorMessage) : base(errorMessage) { }
    }

    public class CommunicationException : IdsException
    {
        public CommunicationException(string errorMessage) : base(errorMessage) { }
    }

    public class ChannelTerminatedException : IdsException
    {
        public ChannelTerminatedException(string errorMessage) : base(errorMessage) { }
    }

    public class ServiceReturnedNoInformationException : IdsException
    {
        public ServiceReturnedNoInformationException(string errorMessage) : base(errorMessage) { }
    }
}
