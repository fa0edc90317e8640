/*
 * One layout slot: a contact item ID paired with a global setting ID, where 0 marks an unset part.
 */
namespace Garrora
{
    public class TContactItemDisplay
    {
        public int ContactItemID
        {
            get; set;
        }
        public int GlobalSettingID
        {
            get; set;
        }
        public TContactItemDisplay(int contactItemID, int globalSettingID)
        {
            ContactItemID = contactItemID;
            GlobalSettingID = globalSettingID;
        }
    }
}
