/*
 * Returns a subject string and a message string for a given eMessageTransport and
 * TUserObjectInterestLinkContainer.
 */
namespace Garrora.Interfaces
{
    public interface IHasReminderNotificationDescriptor
    {
        string GetSubject(eMessageTransport transportType, Garrora.Data.TUserObjectInterestLinkContainer linkContainer);
        string GetMessage(eMessageTransport transportType, Garrora.Data.TUserObjectInterestLinkContainer linkContainer);
    }
}
