namespace Garrora.Data
{
    /// <summary>How an address is written out: on one line with ", " between its parts, one part a
    /// line, or one part a line with HTML breaks.</summary>
    public enum eAddressFormat
    {
        SingleLine,
        MultiLine,
        HtmlMultiLine
    }
}
