
namespace NorvaRo.Support
{
    /// <summary>
    /// Unit of a reminder period.
    /// </summary>
    public enum eReminderDatePeriod
    {
        Days,
        [System.ComponentModel.Description("Months")]
        Months,
        [System.ComponentModel.Description("Years")]
        Years
    }

    /// <summary>
    /// Whether finishing a certificate creates a reminder; Off creates none.
    /// </summary>
    public enum eCreateReminderOnComplete
    {
        Off,
        [System.ComponentModel.Description("Create when complete")]
        Create,
        [System.ComponentModel.Description("Auto Create when complete")]
        AutoCreate,
        No = Off, // the reminder manager's names: no reminder,
        DisplayBeforeClose = Create // and the reminder shown to the user before the certificate closes
    }
}
