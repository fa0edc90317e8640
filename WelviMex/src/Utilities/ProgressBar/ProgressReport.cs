using System;
using System.Collections.Generic;

namespace WelviMex.Utilities.ProgressBar
{
    /// <summary>
    /// One item a progress task worked on: what the user sees, which record it was and the file it
    /// produced (empty when nothing was produced).
    /// </summary>
    public class ProgressInformation
    {
        public string DisplayText { get; set; }
        public int ObjectID { get; set; }
        public Type ObjectType { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// The outcome of a progress task: every item filed under how it ended. Each report type has
    /// a list from the start, so a caller can index any of them.
    /// </summary>
    public class ProgressReport
    {
        public enum eReportType
        {
            Successful,
            NoSchemaFound,
            CertificateIsLocked,
            Unknown
        }

        public Dictionary<eReportType, List<ProgressInformation>> Results { get; private set; }

        public ProgressReport()
        {
            Results = new Dictionary<eReportType, List<ProgressInformation>>();
            foreach (eReportType type in Enum.GetValues(typeof(eReportType)))
            {
                Results.Add(type, new List<ProgressInformation>());
            }
        }

        public void Add(eReportType type, ProgressInformation information)
        {
            Results[type].Add(information);
        }
    }

    public class ProgressCompleteeventArgs : EventArgs
    {
        public ProgressReport Report { get; private set; }

        public ProgressCompleteeventArgs(ProgressReport report)
        {
            Report = report;
        }
    }
}
