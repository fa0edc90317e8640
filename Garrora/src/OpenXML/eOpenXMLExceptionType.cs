/*
 * Kinds of OpenXML error; the only member is BadCellFormatList.
 */
namespace Garrora.OpenXML
{
    public enum eOpenXMLExceptionType
    {
        BadCellFormatList
    }
}
