namespace Garrora.Utilities
{
    /// <summary>
    /// Tells apart the property change notification groups that share one object type.
    /// </summary>
    public enum ePCNContext
    {
        None,
        SalesEnquiry,
        TechIncident,
        Address_Company,
        Address_Contact,
        EquipmentActionListLink_Main,
        EquipmentActionListLink_Job,
        EquipmentLink_Job,
        EquipmentLink_Quote,
        EngineerPlanning_Job,
        EngineerPlanning_Project
    }
}
