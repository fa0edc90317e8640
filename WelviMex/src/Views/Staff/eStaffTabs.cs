/*
 * Seven staff tab values, numbered zero to six in declaration order.
 */
namespace WelviMex.Views.Staff
{
    public enum eStaffTabs { Details, Notes, Holidays, Absents, Documents, Privileges, TabletConfiguration }
}
