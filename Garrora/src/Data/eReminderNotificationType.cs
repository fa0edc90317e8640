namespace Garrora.Data
{
    /// <summary>How a reminder reaches someone, worked out from the contact item it goes to.</summary>
    public enum eReminderNotificationType
    {
        NONE,
        EMAIL,
        TEXT_MESSAGE
    }
}
