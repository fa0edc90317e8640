/*
 * Holds message templates whose {0} and {1} are composite-format slots, so
 * String.Format(LOCK_RELEASE, 42) would give LOCK_RELEASE|42. The two ping commands take no
 * arguments.
 */
namespace Garrora.Remote
{
    public static class PackageCommunicationCommands
    {
        public static string INVOICE_FROM_JOB { get { return "Job|{0}|Links"; } }
        public static string LOCK_RELEASE { get { return "LOCK_RELEASE|{0}"; } }
        public static string ENGINEER_ADDED_TO_JOB { get { return "Job_Engingeer_Add|{0}|{1}"; } }
        public static string GPS_PING { get { return "GPS_PING"; } }
        public static string DASH_PING { get { return "DASH_PING"; } }
    }
}
