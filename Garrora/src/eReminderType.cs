using Garrora;
using Garrora.Data;
using Garrora.Components;


namespace Garrora
{
    /// <summary>
    /// Implicit values. IntrusiveWithSnooze is 0 and so is the default. Off is last.
    /// </summary>
    public enum eReminderType
    {

        IntrusiveWithSnooze,

        Intrusive,
        PersistentUnintrusive,
        Unintrusive,

        Sticky,

        Sound,

        Off,

        // The vendor's reminders about this copy: certificate warranty expiry notices (five days,
        // four weeks, one day ahead) and product subscription renewal.
        Fiveday,
        CertificateWarranty,
        FourWeek,
        OneDay,
        ProductSubscription
    }

}
