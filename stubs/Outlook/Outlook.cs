// Stand-in for the Outlook automation interop (Microsoft.Office.Interop.Outlook): Outlook is a host
// program that can't be had here. Only the enumerations that GarroraRedemption names when it hands
// values to the MAPI stand-in (stubs/Redemption).
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6,
    }

    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }
}
