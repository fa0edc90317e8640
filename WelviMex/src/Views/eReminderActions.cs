/*
 * Reminder actions; Unknown is the zero default, followed by three snooze lengths and Dismiss.
 */
using Garrora.Data;
using WelviMex.Controls_and_Objects.Models;

namespace WelviMex.Views
{
    public enum eReminderActions { Unknown, Snooze5Mins, Snooze1Hour, Snooze1Day, Dismiss }

}
