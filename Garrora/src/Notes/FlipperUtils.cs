/*
 * Registers numbered heading paragraph styles on a rich-edit document, each sized relative to the
 * document's default font size so that deeper levels get smaller text.
 */
using DevExpress.XtraRichEdit.API.Native;

namespace Garrora.Notes
{
    public static class FlipperUtils
    {
        /// <summary>
        /// Adds six heading styles named "garrora heading 1" to "garrora heading 6", with outline
        /// levels 1 to 6.
        /// </summary>
        public static void AddDefaultParagraphsToDocument(Document doc)
        {
            for (int i = 1; i < 7; i++)
            {
                ParagraphStyle heading1 = doc.ParagraphStyles.CreateNew();
                heading1.Name = "garrora heading " + i.ToString();
                heading1.FontName = "Calibri";
                heading1.ForeColor = System.Drawing.Color.Black;
                heading1.OutlineLevel = i;
                // Size shrinks by 4 points per level: with a default size of 11, level 1 gets 31
                // and level 6 gets 11.
                heading1.FontSize = doc.DefaultCharacterProperties.FontSize + ((6-i)*4);
                doc.ParagraphStyles.Add(heading1);
            }
        }

    }
}
