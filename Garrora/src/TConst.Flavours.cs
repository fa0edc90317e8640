/*
 * Keeps process-wide static settings of TConst: a debug file path with its temp folder filled in,
 * a table mapping flavour keys to a display name and a numeric id, and a notification flag. The
 * flavour table is built on its first read and then held in _GarroraFlavours, so each later read
 * returns that same dictionary object. Keys are the strings cUtils.Flavour returns for a major
 * flavour and, for some entries, a minor flavour, and callers look up a flavour by that string.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Core;

namespace Garrora
{
    public partial class TConst
	{
		public static string DEBUG_FILE
		{
			// The substitution runs on every read and matches "%temp%" in exact case only.
			// GetTempPath returns a path that ends in a directory separator, so a stored
			// "%temp%debug.txt" becomes the temp folder followed by debug.txt. A value without the
			// placeholder comes back unchanged.
			get { return _DEBUG_FILE.Replace("%temp%", System.IO.Path.GetTempPath()); }
		}
		public static ConcurrentDictionary<string, FlavourInfo> GarroraFlavours
		{
			get
			{
				// The table is filled through a local variable and stored in the field only after
				// every entry is added, so a reader of _GarroraFlavours never sees a half-filled
				// table.
				if (_GarroraFlavours is null)
				{
					ConcurrentDictionary<string, FlavourInfo> flavoursToAdd;
					flavoursToAdd = new ConcurrentDictionary<string, FlavourInfo>();
					// Entries that pass only a major flavour use the one-argument cUtils.Flavour
					// overload. The id is the second FlavourInfo argument, so "Garrora" gets id 0.
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.None), new FlavourInfo("Garrora", 0));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.DevApp), new FlavourInfo("Development App", 30));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraInternalTool), new FlavourInfo("Inhouse Tool", 31));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraSoap4), new FlavourInfo("Garrora4 SOAP Service", 21));
					// The garrora major flavour has three minor editions, each with its own id:
					// Lite 1, Service 2 and Enterprise 3.
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.garrora, eMinorFlavour.Lite), new FlavourInfo("Garrora Lite", 1));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.garrora, eMinorFlavour.Service), new FlavourInfo("Garrora Service", 2));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.garrora, eMinorFlavour.Enterprise), new FlavourInfo("Garrora Enterprise", 3));
					// Display names are not unique: ids 5 and 6 both show "Garrora Tablet". Ids
					// are not unique either: 0 is used here and for the GarroraRemote2016 entry
					// with no minor flavour.
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.Tablet), new FlavourInfo("Garrora Tablet", 5));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.Tablet, eMinorFlavour.Tablet2), new FlavourInfo("Garrora Tablet", 6));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote, eMinorFlavour.GarroraTablet), new FlavourInfo("Remote", 10));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote, eMinorFlavour.GarroraMobile), new FlavourInfo("Remote Mobile", 11));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote, eMinorFlavour.GarroraPhone), new FlavourInfo("Remote Smartphone", 12));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraTool), new FlavourInfo("Garrora tool", 15));
					// Remote 2016 names are GarroraRemote2016Name followed by the minor flavour in
					// brackets, so this entry reads that name plus " (Sales)" and has id 16.
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.Sales), new FlavourInfo(GarroraRemote2016Name + " (Sales)", 16));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.Engineer), new FlavourInfo(GarroraRemote2016Name + " (Engineer)", 17));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.Customer), new FlavourInfo(GarroraRemote2016Name + " (Customer)", 18));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.ServiceManager), new FlavourInfo(GarroraRemote2016Name + " (ServiceManager)", 19));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.Dashboard), new FlavourInfo(GarroraRemote2016Name + " (Dashboard)", 32));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.Site), new FlavourInfo(GarroraRemote2016Name + " (Site)", 33));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.None), new FlavourInfo(GarroraRemote2016Name, 0));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraRemote2016, eMinorFlavour.Dashboard), new FlavourInfo(GarroraRemote2016Name + " (Dashboard)", 19));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraServer), new FlavourInfo("Garrora Server", 20));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraProjectManagement), new FlavourInfo("Garrora Project Management", 22));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraSkyNet), new FlavourInfo("Skynet", 23));
					// Certification names join words with underscores instead of spaces. The
					// Tablet certification entries further down mirror these three with ids 27 to
					// 29.
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraPortalCertification, eMinorFlavour.Generic), new FlavourInfo("Certification_Generic", 24));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraPortalCertification, eMinorFlavour.ELLATRA), new FlavourInfo("Certification_ELLATRA", 25));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraPortalCertification, eMinorFlavour.GasMark), new FlavourInfo("Certification_GarroraGas", 26));
					// The regional editions that flavour.hash names (AppFlavourHelper), which the
					// certificate program runs as when it has no activation.
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraPortalCertification, eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_SOUTH), new FlavourInfo("Certification_UNITED_KINGDOM_WI_ENGLAND_SOUTH", 34));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraPortalCertification, eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_NORTH), new FlavourInfo("Certification_UNITED_KINGDOM_WI_ENGLAND_NORTH", 35));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.GarroraPortalCertification, eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_CUMBRIA), new FlavourInfo("Certification_UNITED_KINGDOM_WI_ENGLAND_CUMBRIA", 36));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.Tablet, eMinorFlavour.TabletCertificationGeneric), new FlavourInfo("Tablet Certification_Generic", 27));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.Tablet, eMinorFlavour.TabletCertificationEllaTra), new FlavourInfo("Tablet Certification_ELLATRA", 28));
					flavoursToAdd.TryAdd(cUtils.Flavour(eMajorFlavour.Tablet, eMinorFlavour.TabletCertificationGas), new FlavourInfo("Tablet Certification_GarroraGas", 29));
					_GarroraFlavours = flavoursToAdd;
				}
				// The field is returned as it stands, and because it is a shared mutable
				// ConcurrentDictionary, any entry a caller adds later stays for the rest of the
				// process.
				return _GarroraFlavours;
			}
		}
				
		/// <summary>
		/// This is a plain static flag with no checks on get or set, so every reader in the process
		/// sees the last value written.
		/// </summary>
		public static bool NotifyGlobal
		{
			get { return _notifyGlobal; }
			set { _notifyGlobal = value; }
		}
	}	
	
}
