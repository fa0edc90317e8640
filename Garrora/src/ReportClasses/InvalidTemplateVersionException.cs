/*
 * Exception for unusable report templates, carrying the template's stored version text, or empty
 * when unreadable.
 */
namespace Garrora.ReportClasses
{
    using System;

    public class InvalidTemplateVersionException : Exception
    {
        public string NeedsVersion { get; private set; }

        public InvalidTemplateVersionException(string message, string needsversion)
            : base(message)
        {
            NeedsVersion = needsversion;
        }
    }
}
