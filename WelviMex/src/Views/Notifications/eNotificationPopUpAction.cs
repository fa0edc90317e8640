/*
 * Two pop-up actions; Remove is zero, so it is the default.
 */
namespace WelviMex.Views.Notifications
{
    public enum eNotificationPopUpAction { Remove, Add }
}
