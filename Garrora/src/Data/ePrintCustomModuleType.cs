namespace Garrora.Data
{
    // ----------------------------------------------------
    // **** Do NOT EVER CHANGE THE VALUES IN ENUMERATIONS, EXPECIALLY
    // IN PUBLIC TABLE ENTITY ENUMS ****
    // ----------------------------------------------------
    public enum ePrintCustomModuleType
    {
        /// <summary>
        /// These values are stored, so existing rows depend on them. Add new members with new
        /// numbers instead of renumbering.
        /// </summary>
        Original = 0,
        EquipmentActionList = 1
    }

}
