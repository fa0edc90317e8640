using System;

namespace Garrora.MSGraph
{
    /// <summary>
    /// A calendar item in the app's own form, as compared with a Graph event when a calendar is
    /// synchronised.
    /// </summary>
    public class MSGraphAppointment
    {
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public bool Recurring { get; set; }
        public bool IsChangedOccurrence { get; set; }
    }
}
