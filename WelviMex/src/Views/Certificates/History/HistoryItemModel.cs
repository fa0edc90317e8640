using Garrora.Data;

namespace WelviMex.Views.Certificates.History
{
    /// <summary>
    /// One row of the certificate history grid, which makes a column of each property: what
    /// happened, who did it, when, the detail and the machine it was done on.
    /// </summary>
    public class HistoryItemModel
    {
        public string Action { get; private set; }
        public string User { get; private set; }
        public string Date { get; private set; }
        public string Detail { get; private set; }
        public string MachineName { get; private set; }

        public HistoryItemModel(string action, TUser user, string date, string detail, string machineName)
        {
            Action = action;
            User = user == null ? "" : user.DisplayName;
            Date = date;
            Detail = detail;
            MachineName = machineName;
        }
    }
}
