/*
 * Event data for a message to be shown: a title, the message text and a category from the nested
 * enum. The parameterless constructor gives empty strings and Unknown.
 */
using System;

namespace Garrora.Data
{
    public class ShowMessageEventArgs : EventArgs
    {
        public enum eMessageType
        {
            Unknown,
            EngineerWarning,
            LicenceWarning,
            Error,
            LicenceError
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public eMessageType MessageType { get; set; }

        /// <summary>
        /// Stores the three given values as they are, with no null or empty checks.
        /// </summary>
        public ShowMessageEventArgs(string title, string message, eMessageType type)
        {
            Title = title;
            Message = message;
            MessageType = type;
        }
        public ShowMessageEventArgs()
        {
            Title = "";
            Message = "";
            MessageType = eMessageType.Unknown;
        }
    }
}
