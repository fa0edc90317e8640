namespace Garrora.Data
{
    /// <summary>What a notification shown to the user is about; stored as its number.</summary>
    public enum eNotificationType
    {
        None,
        Message,
        News,
        Reminders,
        Error,
        Other,
        DriveSpace,
        SystemUpdate,
        Certificate,
        CertificateTemplateOutofDate,
        CertificateTemplatesOutofDate,
        Cert_Builder_New_Cert_Template,
        Cert_Builder_Updated_Cert_Template,
        SMSNotification,
        SMSNotificationReady,
        GarroraCoverReminder
    }
}
