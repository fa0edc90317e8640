using System.Collections.Generic;
using System.Drawing.Text;
using System.Threading;

namespace Garrora
{
    /// <summary>
    /// Fills LoadedFontNames on a background thread started by the constructor; the list can be
    /// partial or empty while loading runs.
    /// </summary>
    public class TFontLoader
    {
		/// <summary>
		/// Returns the live list being filled, not a copy, so reading it during loading races with
		/// Add.
		/// </summary>
		public List<string> LoadedFontNames {get{return Fontnames;}}
		private List<string> Fontnames = new List<string>();

		public TFontLoader()
        {
			// Foreground thread, so a still-running load keeps the process alive until it
			// finishes.
			Thread T = new Thread(LoadFonts);
			T.Start();
		}

		private void LoadFonts()
		{
			InstalledFontCollection IFC = new InstalledFontCollection();

			for(int n=0;n<IFC.Families.Length;++n)
			{
				Fontnames.Add(IFC.Families[n].Name);
			}
		}

	}
}
