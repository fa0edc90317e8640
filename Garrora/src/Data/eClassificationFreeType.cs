namespace Garrora.Data
{
    /// <summary>
    /// The kind of value a free classification holds. Stored by name in FreeType.
    /// </summary>
    public enum eClassificationFreeType
    {
        Text,
        MemoText,
        Number,
        YesNo,
        DateTime
    }
}
