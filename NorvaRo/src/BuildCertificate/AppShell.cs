/*
 * Opens the TfrmMain designer form, either built from a given Certificate and its map, or loaded
 * by item ID in a caller-chosen open mode; both paths call TfrmMain.PreLoad before constructing
 * the form.
 */
using Garrora.CertificateBuilder.Core;

using ElectricalDesigner;
using static ElectricalDesigner.Program;

using System.Windows.Forms;

namespace NorvaRo.BuildCertificate
{
	public class AppShell
	{
		public void Invoke(Certificate cert)
		{
			TfrmMain.PreLoad();
			var frm = new TfrmMain(new OpenModeMetaData { OpenMode = eOpenMode.ConstructFromCert, ConnectionSet = true, OriginalCertificate = cert, CertificateMap = cert.Map });
			frm.ShowDialog();
		}

		public void Invoke(int itemID, int openMode, bool modal = true)
		{
			TfrmMain.PreLoad();
			// The int is cast straight to eOpenMode, so its values must match that enum's members.
			var frm = new TfrmMain(new OpenModeMetaData() { ConnectionSet = true, OpeningID = itemID, OpenMode = (eOpenMode)openMode });
			// ShowDialog blocks until the form closes; Show returns at once and leaves the form
			// open.
			if (modal)
				frm.ShowDialog();

			else
				frm.Show();
		}
	}
	
}
