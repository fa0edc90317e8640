/*
 * Holds one line of a process run log: its text and whether it is information, an error or an
 * exception, both fixed at construction.
 */
using System;

namespace Garrora.GDPR
{
    public class ProcessLogItem
    {
        public enum eLogType { Exception, Error, Info }

        public string Text { get; private set; }
        public eLogType LogType { get; private set; }

        public ProcessLogItem(string text, eLogType logType)
        {
            Text = text;
            LogType = logType;
        }
    }
}
