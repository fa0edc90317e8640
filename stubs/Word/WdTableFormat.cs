// Stand-in for Word interop's table formats (Microsoft.Office.Interop.Word.WdTableFormat): the
// built-in table looks a mail-merge table style maps to. Only the members the project names.
namespace Microsoft.Office.Interop.Word
{
    public enum WdTableFormat
    {
        wdTableFormat3DEffects1,
        wdTableFormat3DEffects2,
        wdTableFormat3DEffects3,
        wdTableFormatClassic1,
        wdTableFormatClassic2,
        wdTableFormatClassic3,
        wdTableFormatClassic4,
        wdTableFormatColorful1,
        wdTableFormatColorful2,
        wdTableFormatColorful3,
        wdTableFormatContemporary,
        wdTableFormatElegant,
        wdTableFormatProfessional,
        wdTableFormatSimple1,
        wdTableFormatSimple2,
        wdTableFormatSimple3,
        wdTableFormatSubtle1,
        wdTableFormatSubtle2,
    }
}
