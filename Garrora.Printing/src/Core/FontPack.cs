using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Garrora.Printing.FontUtils
{
    /// <summary>
    /// A set of font files shipped beside the program (FontPacks folder) for documents whose
    /// fonts are not installed.
    /// </summary>
    public class FontPack
    {
        public string Name { get; set; }
        public List<FontPackFont> Fonts { get; set; } = new List<FontPackFont>();

        [XmlIgnore]
        public PrivateFontCollection pfc { get; private set; } = new PrivateFontCollection();

        [XmlIgnore]
        public List<string> UsableFontFamilyNames { get; private set; } = new List<string>();

        /// <summary>
        /// Loads the font data into the private collection GDI+ draws with.
        /// </summary>
        internal void LoadFonts()
        {
            foreach (FontPackFont font in Fonts.Where(o => o.Data != null && o.Data.Length > 0))
            {
                // GDI+ reads memory fonts lazily, so the copy stays allocated for the process.
                IntPtr data = Marshal.AllocCoTaskMem(font.Data.Length);
                Marshal.Copy(font.Data, 0, data, font.Data.Length);
                pfc.AddMemoryFont(data, font.Data.Length);
            }
            UsableFontFamilyNames = pfc.Families.Select(o => o.Name).ToList();
        }
    }

    public class FontPackFont
    {
        public string FamilyName { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public byte[] Data { get; set; }
    }

    public static class FontPackSerialiser
    {
        /// <summary>
        /// Reads a font pack file (XML); null when it cannot be read.
        /// </summary>
        public static FontPack Load(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    FontPack pack = new XmlSerializer(typeof(FontPack)).Deserialize(fs) as FontPack;
                    if (pack != null)
                    {
                        if (string.IsNullOrWhiteSpace(pack.Name))
                            pack.Name = Path.GetFileNameWithoutExtension(path);
                        pack.LoadFonts();
                    }
                    return pack;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }
}
