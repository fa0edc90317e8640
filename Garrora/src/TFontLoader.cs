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
		/// Returns a copy of the names loaded so far, taken under the same lock as
		/// Add.
		/// </summary>
		public List<string> LoadedFontNames {get{lock(Fontnames){return new List<string>(Fontnames);}}}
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
				lock(Fontnames){Fontnames.Add(IFC.Families[n].Name);}
			}
		}

	}
}
