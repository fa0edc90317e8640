/*
 * Startup page that lists database connection names, moving the saved default connection to the
 * top. Double-clicking a name starts the loader's background work with that connection. The page
 * only builds the worker and hands it the request; the loader's own handlers do the connecting and
 * handle completion.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Markup;
using Garrora;
using Core.Exceptions;
using Core.Licensing;
using DevExpress.Xpf.Core;

namespace WelviMex.Utilities.SplashScreen
{
	/// <summary>
	/// Interaction logic for SelectDBConnection.xaml
	/// </summary>
	public partial class SelectDBConnection : System.Windows.Controls.Page
	{
		#region Constructors

		public SelectDBConnection()
		{
		}

		private List<string> _DatabaseNames = new List<string>();

		private BackgroundWorker bgLoader;
		private CertificatetionSoftwareLoader Loader;

		#endregion //Constructors

		#region Constructors + Shadows

		/// <summary>
		/// The loader supplies both worker handlers, so the work and its completion logic are
		/// defined outside this page.
		/// </summary>
		public SelectDBConnection(List<string> list, CertificatetionSoftwareLoader Loader)
		{
			this.Loader = Loader;
			_DatabaseNames = list;
			bgLoader = new BackgroundWorker();
			bgLoader.DoWork += Loader.BgLoader_DoWork;
			bgLoader.RunWorkerCompleted += Loader.BgLoader_RunWorkerCompleted;
			InitializeComponent();
		}

		#endregion //Constructors + Shadows

		/// <summary>
		/// Argument passed to the worker; AutoConnect is a delegate, so the checkbox is read only
		/// when the worker calls it, not when the package is built.
		/// </summary>
		public class WorkerPackage
		{
			public string ConnectionName { get; set; }

			public CertificatetionSoftwareLoader Loader { get; set; }

			public Func<bool> AutoConnect { get; set; }

		}

		protected override void OnInitialized(EventArgs e)
		{
			//Check for a default connection first...
			DefaultConnectionRecord def = DefaultConnectionsList.GetDefaultConnection();
			if (def != null)
			{
				int pos = -1;
				for (int i = 0; i < _DatabaseNames.Count; i++)
				{
					if (_DatabaseNames[i] == def.DefaultConnectionName)
					{
						pos = i;
						break;
					}
				}
				// Example: with names [A, B, C] and default C, the list becomes [C, A, B] and
				// index 0 is selected.
				if (pos != -1)
				{
					string item = _DatabaseNames[pos];
					_DatabaseNames.RemoveAt(pos);
					_DatabaseNames.Insert(0, item);
					listBox.SelectedIndex = 0;
				}

			}

			listBox.ItemsSource = _DatabaseNames;
			base.OnInitialized(e);
		}


		private void DisableControls()
		{
			listBox.IsEnabled = false;
			chkAutoConnect.IsEnabled = false;
		}

		private void listBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (listBox.SelectedItem != null)
			{
				try
				{
					Loader.frmSplash.SetLoading(true);
					string connectionName = listBox.SelectedItem.ToString();
					// Controls are disabled before the worker starts so that a second selection
					// cannot be made during loading.
					DisableControls();
					WorkerPackage package = new WorkerPackage
					{
						ConnectionName = connectionName,
						Loader = Loader,
						AutoConnect = () => chkAutoConnect.IsChecked.Value,
					};
					bgLoader.RunWorkerAsync(package);
				}
				catch (DbException) //Cannot use Access with 64-BIT OS
				{
					// A database exception here is reported through the loader's abort path with a
					// message about 64-bit Access.
					Loader.ThrowAbort("Cannot use Access with 64-bit Garrora.\n\r\n\rPlease use SQL Server, or run the 32-bit version of Garrora");
				}
			}
		}

	}
}
