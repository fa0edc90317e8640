/*
 * Defines a two-level exception hierarchy for the MSGraph namespace: one abstract root, abstract
 * category classes beneath it, and concrete exception types that code can throw. Every class
 * offers the three usual constructors (none, message, message plus inner exception), and each one
 * forwards its arguments to its base class, so the message and inner exception reach
 * System.Exception as given. The abstract classes have only protected constructors, so callers can
 * throw only the concrete types but can catch a whole category at once. Which catch block handles
 * an exception depends on the base class chosen here, not on the class name.
 */
using System;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Root of the hierarchy: a single catch on this type handles every exception declared below,
    /// while other System.Exception types pass through it.
    /// </summary>
    public abstract class MSGraphException : Exception
    {
        protected MSGraphException()
        {
        }

        protected MSGraphException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passing inner keeps the original failure reachable through InnerException, so a
        /// lower-level error can be wrapped without losing its stack trace.
        /// </summary>
        protected MSGraphException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Category for sign-in failures; the silent and interactive types further down are its two
    /// concrete subclasses here.
    /// </summary>
    public abstract class MSGraphAuthorisationException : MSGraphException
    {
        protected MSGraphAuthorisationException()
        {
        }

        protected MSGraphAuthorisationException(string message) : base(message)
        {
        }

        protected MSGraphAuthorisationException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Category for export failures; most of the concrete types below derive from it.
    /// </summary>
    public abstract class MSGraphExportException : MSGraphException
    {
        protected MSGraphExportException()
        {
        }
        protected MSGraphExportException(string message) : base(message)
        {
        }

        protected MSGraphExportException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// With only protected constructors, this category can be raised only through a derived class.
    /// </summary>
    public abstract class MSGraphOverlayException : MSGraphException
    {
        protected MSGraphOverlayException()
        {
        }

        protected MSGraphOverlayException(string message) : base(message)
        {
        }

        protected MSGraphOverlayException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Category for cloud storage failures; MSGraphCheckingInException at the end is its concrete
    /// type here.
    /// </summary>
    public abstract class MSGraphCloudStorageException : MSGraphException
    {
        protected MSGraphCloudStorageException()
        {
        }

        protected MSGraphCloudStorageException(string message) : base(message)
        {
        }

        protected MSGraphCloudStorageException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Public constructors make this type throwable directly; handlers for
    /// MSGraphAuthorisationException or MSGraphException also receive it.
    /// </summary>
    public class MSGraphSilentAuthException : MSGraphAuthorisationException
    {
        public MSGraphSilentAuthException()
        {
        }

        public MSGraphSilentAuthException(string message) : base(message)
        {
        }

        public MSGraphSilentAuthException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphInteractiveAuthException : MSGraphAuthorisationException
    {
        public MSGraphInteractiveAuthException()
        {
        }

        public MSGraphInteractiveAuthException(string message) : base(message)
        {
        }

        public MSGraphInteractiveAuthException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphExportMetaDataNotSetException : MSGraphExportException
    {
        public MSGraphExportMetaDataNotSetException()
        {
        }

        public MSGraphExportMetaDataNotSetException(string message) : base(message)
        {
        }

        public MSGraphExportMetaDataNotSetException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphExportMetaDataVerificationException : MSGraphExportException
    {
        public MSGraphExportMetaDataVerificationException()
        {
        }

        public MSGraphExportMetaDataVerificationException(string message) : base(message)
        {
        }

        public MSGraphExportMetaDataVerificationException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphInstanceNotFoundException : MSGraphExportException
    {
        public MSGraphInstanceNotFoundException()
        {
        }

        public MSGraphInstanceNotFoundException(string message) : base(message)
        {
        }

        public MSGraphInstanceNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphExportGeneralException : MSGraphExportException
    {
        public MSGraphExportGeneralException()
        {
        }

        public MSGraphExportGeneralException(string message) : base(message)
        {
        }

        public MSGraphExportGeneralException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphInstanceMatchingException : MSGraphExportException
    {
        public MSGraphInstanceMatchingException()
        {
        }

        public MSGraphInstanceMatchingException(string message) : base(message)
        {
        }

        public MSGraphInstanceMatchingException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class MSGraphContainsDuplicateItemException : MSGraphExportException
    {
        public MSGraphContainsDuplicateItemException()
        {
        }

        public MSGraphContainsDuplicateItemException(string message) : base(message)
        {
        }

        public MSGraphContainsDuplicateItemException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Although named for authentication, this type derives from the export category, so handlers
    /// for MSGraphExportException catch it and handlers for MSGraphAuthorisationException do not.
    /// </summary>
    public class MSGraphSilentAuthDuringExportException : MSGraphExportException
    {
        public MSGraphSilentAuthDuringExportException()
        {
        }

        public MSGraphSilentAuthDuringExportException(string message) : base(message)
        {
        }

        public MSGraphSilentAuthDuringExportException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Shares the export base with the type above, so a catch on MSGraphExportException handles a
    /// sign-in failure during mailing in the same block as other export errors.
    /// </summary>
    public class MSGraphSilentAuthDuringMailException : MSGraphExportException
    {
        public MSGraphSilentAuthDuringMailException()
        {
        }

        public MSGraphSilentAuthDuringMailException(string message) : base(message)
        {
        }

        public MSGraphSilentAuthDuringMailException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Derives straight from the root, outside every category, so only a catch on this type or on
    /// MSGraphException handles it.
    /// </summary>
    public class MSGraphSchemaExtensionException : MSGraphException
    {
        public MSGraphSchemaExtensionException()
        {
        }

        public MSGraphSchemaExtensionException(string message) : base(message)
        {
        }

        public MSGraphSchemaExtensionException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Handled by catches on this type, on MSGraphCloudStorageException or on the root.
    /// </summary>
    public class MSGraphCheckingInException : MSGraphCloudStorageException
    {
        public MSGraphCheckingInException()
        {
        }

        public MSGraphCheckingInException(string message) : base(message)
        {
        }

        public MSGraphCheckingInException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
