using System;

namespace WelviMex.Views.QSMode
{
    /// <summary>
    /// One line of the QS mode set-up log: what happened, how it went and when.
    /// </summary>
    public class LogMessage
    {
        public enum eLogState
        {
            Info,
            Success,
            Warning,
            error
        }

        public string Message { get; private set; }

        public eLogState State { get; private set; }

        public DateTime Time { get; private set; }

        public LogMessage(string message, eLogState state)
        {
            Message = message;
            State = state;
            Time = DateTime.Now;
        }

        public override string ToString()
        {
            return $"{Time:HH:mm:ss} {State}: {Message}";
        }
    }
}
