using Garrora.Printing.FontUtils;
using PdfSharp.Fonts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garrora.Printing
{
    /// <summary>
    /// Gives PDFsharp the font files for a family name: a loaded font pack first, then the TrueType
    /// files installed under the system font folders. Common Windows families are served by their
    /// metric-compatible Liberation fonts; anything unknown falls back to Liberation Sans or DejaVu
    /// Sans.
    /// </summary>
    public class InstalledFontResolver : IFontResolver
    {
        private static readonly string[] FontFolders =
        {
            "/usr/share/fonts", "/usr/local/share/fonts",
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts)
        };

        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Arial", "LiberationSans" }, { "Helvetica", "LiberationSans" }, { "Calibri", "LiberationSans" },
            { "Segoe UI", "LiberationSans" }, { "Tahoma", "LiberationSans" }, { "Verdana", "LiberationSans" },
            { "Microsoft Sans Serif", "LiberationSans" }, { "Times New Roman", "LiberationSerif" },
            { "Times", "LiberationSerif" }, { "Courier New", "LiberationMono" }, { "Courier", "LiberationMono" }
        };

        private readonly Dictionary<string, string> Files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public InstalledFontResolver()
        {
            foreach (string folder in FontFolders.Where(o => !string.IsNullOrEmpty(o) && Directory.Exists(o)))
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                {
                    string key = Path.GetFileNameWithoutExtension(file);
                    if (!Files.ContainsKey(key))
                        Files.Add(key, file);
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            foreach (FontPack pack in PrintEngine.LoadedFontPacks.Values)
            {
                FontPackFont font = pack.Fonts.FirstOrDefault(o => string.Equals(o.FamilyName, familyName, StringComparison.OrdinalIgnoreCase) && o.Bold == isBold && o.Italic == isItalic)
                    ?? pack.Fonts.FirstOrDefault(o => string.Equals(o.FamilyName, familyName, StringComparison.OrdinalIgnoreCase));
                if (font != null)
                    return new FontResolverInfo("pack|" + pack.Name + "|" + pack.Fonts.IndexOf(font), isBold && !font.Bold, isItalic && !font.Italic);
            }

            string baseName = Aliases.TryGetValue(familyName ?? string.Empty, out string alias) ? alias : (familyName ?? string.Empty).Replace(" ", "");
            foreach (string name in new[] { baseName, "LiberationSans", "DejaVuSans" })
            {
                string face = FindFace(name, isBold, isItalic, out bool simulateBold, out bool simulateItalic);
                if (face != null)
                    return new FontResolverInfo(face, simulateBold, simulateItalic);
            }
            return null;
        }

        private string FindFace(string name, bool bold, bool italic, out bool simulateBold, out bool simulateItalic)
        {
            simulateBold = false;
            simulateItalic = false;
            var suffixes = new List<string>();
            if (bold && italic) suffixes.AddRange(new[] { "-BoldItalic", "-BoldOblique" });
            else if (bold) suffixes.Add("-Bold");
            else if (italic) suffixes.AddRange(new[] { "-Italic", "-Oblique" });
            foreach (string s in suffixes)
                if (Files.ContainsKey(name + s)) return name + s;
            foreach (string s in new[] { "-Regular", "" })
            {
                if (Files.ContainsKey(name + s))
                {
                    simulateBold = bold;
                    simulateItalic = italic;
                    return name + s;
                }
            }
            return null;
        }

        public byte[] GetFont(string faceName)
        {
            if (faceName.StartsWith("pack|"))
            {
                string[] parts = faceName.Split('|');
                if (PrintEngine.LoadedFontPacks.TryGetValue(parts[1], out FontPack pack))
                    return pack.Fonts[int.Parse(parts[2])].Data;
                return null;
            }
            return Files.TryGetValue(faceName, out string file) ? File.ReadAllBytes(file) : null;
        }
    }

    /// <summary>
    /// Hosts the print preview of a set of print packages.
    /// </summary>
    public partial class PrintPreviewContainer
    {
        /// <summary>
        /// Installs the font resolver PDFsharp needs before the first PDF is drawn; later calls
        /// keep the one installed.
        /// </summary>
        public static void SetFontResolver()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new InstalledFontResolver();
        }

        /// <summary>
        /// The optional pages the user has unticked, out of their documents until ticked again.
        /// </summary>
        public List<Garrora.Printing.Shared.Entities.PageEntity> RemovedPages { get; } = new List<Garrora.Printing.Shared.Entities.PageEntity>();

        /// <summary>
        /// An unticked page leaves its document for RemovedPages; a ticked one goes back to the
        /// end of its document's pages, as the WinForms preview does.
        /// </summary>
        public void PageVisiblilityChanged(PrintPreview.TfrmPrintPreview.DocumentPageHolder holder, bool visible)
        {
            if (holder == null)
                return;
            if (visible)
            {
                if (RemovedPages.Remove(holder.Page))
                    holder.Document.Pages.Add(holder.Page);
            }
            else if (!RemovedPages.Contains(holder.Page))
            {
                RemovedPages.Add(holder.Page);
                holder.Document.Pages.Remove(holder.Page);
            }
            RefreshPages();
        }
    }
}
