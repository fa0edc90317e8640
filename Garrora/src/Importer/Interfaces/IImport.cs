namespace Garrora.Importer.Interfaces
{
    /// <summary>
    /// Used by Data.ProcessJComplete()
    /// This maps import variables to entries in the supplied data dictionary
    /// Important Note: Dictionary keys should always be converted to UPPER with use of ToUpper().
    /// </summary>
    public interface IImport
    {
        /// <summary>
        /// Write dictionary keys in upper case so that lookups match.
        /// </summary>
        void ImportValue(string variablename, string value);
    }
}
