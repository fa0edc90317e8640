namespace Garrora.Search
{
    /// <summary>
    /// The parts of a field string, "Display|(type)|table alias|column|input control", as
    /// TSearch.GetFieldDescriptor splits it. PLAINTEXT follows a column name to name its
    /// plain-text copy, which text searches read.
    /// </summary>
    public static class Seperators
    {
        public const string PRIMARYTABLE = "|";
        public const string PRIMARYTABLEFIELDNAME = "|";
        public const string INPUTCONTROL = "|";
        public const string PLAINTEXT = "_PlainText";
    }
}
