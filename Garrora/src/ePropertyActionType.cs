namespace Garrora.Data
{
    /// <summary>
    /// How a property action tells its recipients; stored by name in PropertyAction.PropertyActionType.
    /// </summary>
    public enum ePropertyActionType
    {
        Email,
        SMS,
        Internal,
        MSTeams
    }
}
