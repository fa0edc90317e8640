namespace Garrora.Data
{
    /// <summary>
    /// How a free number classification is shown. Stored by name in FreeNumericFormat.
    /// </summary>
    public enum eClassificationFreeNumberFormat
    {
        None,
        WholeNumber,
        Decimal,
        Currency
    }
}
