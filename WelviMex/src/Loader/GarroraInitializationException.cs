using System;

namespace Garrora.Loader
{
    /// <summary>
    /// Start-up could not connect to or initialise the database; InitializationException says
    /// why when the loader can act on it.
    /// </summary>
    public class GarroraInitializationException : Exception
    {
        public enum eInitializationException
        {
            General,
            LM_ABORT_REMOTELICENCE,
            LM_ABORT_NODBCONNECTION,
            DatabaseUpdateFailed
        }

        public eInitializationException InitializationException { get; private set; }

        public GarroraInitializationException(string message) : this(message, eInitializationException.General)
        {
        }

        public GarroraInitializationException(string message, eInitializationException initializationException) : base(message)
        {
            InitializationException = initializationException;
        }
    }
}
