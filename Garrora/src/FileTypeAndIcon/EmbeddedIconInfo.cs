/*
 * Pairs a file name with an integer icon index as a value type.
 */
namespace Garrora.FileTypeAndIcon
{
    public struct EmbeddedIconInfo
    {
        #region Public Fields

        public string FileName;

        public int IconIndex;

        #endregion Public Fields
    }
}
