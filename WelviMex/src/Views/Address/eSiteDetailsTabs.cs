/*
 * Five site details tab values; Details is zero and the default.
 */
namespace WelviMex.Views.Address
{
    public enum eSiteDetailsTabs { Details, Contacts, Documents, Notes, Equipment }
}
