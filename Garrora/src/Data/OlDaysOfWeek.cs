/*
 * Holds day-of-week bit flags, each day a distinct power of two, so several days can be combined
 * with bitwise OR into one integer mask.
 */
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Garrora.Data {
  public static class OlDaysOfWeek {
    public static int olSunday = 1;
    public static int olMonday = 2;
    public static int olTuesday = 4;
    public static int olWednesday = 8;
    public static int olThursday = 16;
    public static int olFriday = 32;
    public static int olSaturday = 64;
    /// <summary>
    /// Computed once at class initialisation from the fields above: 2|4|8|16|32 gives 62, leaving
    /// out Sunday (1) and Saturday (64).
    /// </summary>
    public static int olWeekdays = (olMonday | olTuesday | olWednesday | olThursday | olFriday);    
  }
}
