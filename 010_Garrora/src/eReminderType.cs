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

        Off
    }

}
