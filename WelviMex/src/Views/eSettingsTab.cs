/*
 * Eleven settings tab values, numbered zero to ten in declaration order.
 */
using System.Windows;
using WelviMex.Controls_and_Objects;

namespace WelviMex.Views
{
    public enum eSettingsTab { General, Backup, Email, SMS, System, Sync, ELLATRA, Logo, Users, Cert, Gas_General }
}
