/*
 * Runs first-run setup in a modal window. Once the window has loaded, a background worker
 * synchronises the verified template list and, in device mode only, synchronises certificates as
 * well. Each progress report is passed to the UI thread and shown through the bound
 * ProgressMessage. On completion the window closes with DialogResult true and the first-time flag
 * set, or with false if the work threw.
 */
using WelviMex;
using WelviMex.Controls_and_Objects.Services.Sync;
using WelviMex.Views.Sync;
using Garrora.CertificateBuilder.Core.Application;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace WelviMex.Views.Auxillary
{
	/// <summary>
	/// Interaction logic for DemoFirstTimeRun.xaml
	/// </summary>
	public partial class DemoFirstTimeRun : INotifyPropertyChanged
	{
		private BackgroundWorker bgWorker;

		private string _progresSMessage;

		/// <summary>
		/// Raises PropertyChanged so the bound text refreshes; it is only set on the UI thread,
		/// through updateMessage.
		/// </summary>
		public string ProgressMessage
		{
			get
			{
				return _progresSMessage;
			}
			set
			{
				_progresSMessage = value;
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("ProgressMessage"));
				}
			}
		}

		private string _welcomeMessage;
		public string WelcomeMessage
		{
			get
			{
				return _welcomeMessage;
			}
			set
			{
				_welcomeMessage = value;
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("WelcomeMessage"));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public DemoFirstTimeRun()
		{
			this.InitializeComponent();
			this.bgWorker = new BackgroundWorker();
			this.bgWorker.DoWork += this.BgWorker_DoWork;
			this.bgWorker.RunWorkerCompleted += this.BgWorker_RunWorkerCompleted;
			this.bgWorker.WorkerReportsProgress = true;
			// Starting the work on Loaded means the window is on screen before any progress text
			// or DialogResult is set.
			base.Loaded += this.DemoFirstTimeRun_Loaded;
			// Makes the window its own binding source for ProgressMessage and WelcomeMessage.
			base.DataContext = this;
			this.WelcomeMessage = "Thank you for installing the Northwind Cert Software, Please wait a moment while we set the program up.";
		}

		private void DemoFirstTimeRun_Loaded(object sender, RoutedEventArgs e)
		{
			this.bgWorker.RunWorkerAsync();
		}

		private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// An exception from BgWorker_DoWork arrives here as e.Error; FirstTimeSyncRun is then
			// left unchanged.
			if (e.Error != null)
			{
				base.DialogResult = new bool?(false);
				return;
			}
			Garrora.Settings.Certification.Common.FirstTimeSyncRun = true;
			base.DialogResult = new bool?(true);
		}

		private void updateMessage(string message)
		{
			// Invoke blocks the worker until the UI thread has applied the text.
			base.Dispatcher.Invoke(delegate
			{
				this.ProgressMessage = message;
			}, DispatcherPriority.Background);
		}

		private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Read once so that both completion callbacks see the same mode.
			bool isDevice = App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device;
			App.ApplicationContainer.CertificateServices.SyncroniseVerifiedTemplateList(delegate(SyncReportObject p)
			{
				this.updateMessage(p.CurrentMessage);
			}, delegate
			{
				// In device mode the final message is left to the device sync below.
				if (!isDevice)
				{
					this.updateMessage("Done! you are ready to go.");
				}
			}, false);
			if (isDevice)
			{
				this.updateMessage("Running first time sync. Please wait..");
				App.ApplicationContainer.SyncronisationService.DeviceSyncroziseCertificatesWithSkynet(delegate(SyncReportObject p)
				{
					this.updateMessage(p.CurrentMessage);
				}, delegate
				{
					this.updateMessage("Done! you are aready to go.");
				}, new Func<bool>(this.ReauthenticateDeviceUser), null);
			}
		}

		private bool ReauthenticateDeviceUser()
		{
			// The password window must be created on the UI thread, and the worker blocks until it
			// closes; a null dialog result counts as false.
			return base.Dispatcher.Invoke<bool>(delegate
			{
				ReenterPassword passwordWindow = new ReenterPassword();
				passwordWindow.Topmost = true;
				return passwordWindow.ShowDialog().GetValueOrDefault();
			});
		}
	}
}
