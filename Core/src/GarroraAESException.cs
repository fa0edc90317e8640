/*
 * Exception that carries an eGarroraAESError code alongside its message, so catch blocks can
 * branch on the code instead of parsing text.
 */
using System;
using System.Security.Cryptography;
using System.Web;

namespace Core
{
    public class GarroraAESException : Exception
    {
        /// <summary>
        /// Set only by the constructor, so the code cannot change after the exception is thrown.
        /// </summary>
        public eGarroraAESError AESError { get; private set; }

        /// <summary>
        /// Chains to the two-argument constructor with an empty message.
        /// </summary>
        public GarroraAESException(eGarroraAESError error) : this(error, string.Empty) { }

        public GarroraAESException(eGarroraAESError error, string message) : base(message)
        {
            this.AESError = error;
        }
    }
}
