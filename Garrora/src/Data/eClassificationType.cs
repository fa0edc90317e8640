namespace Garrora.Data
{
    /// <summary>
    /// How a classification is answered: one choice, several choices, or a free value. Stored by name.
    /// </summary>
    public enum eClassificationType
    {
        NA,
        Single,
        SingleParent,
        Multi,
        Free,
        FreeMulti
    }
}
