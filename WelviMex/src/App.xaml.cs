/*
 * Boots the WPF application through a custom Main. A pre-loader reads the flavour and running mode
 * from the arguments, a theme is picked, and the single App instance is built, with the mode
 * stored in the static ApplicationContainer before the message loop starts. On startup the app
 * hooks data-layer callbacks (primary-key counters, device sync fields, device-mode queries). It
 * then drives a loader whose events swap splash-screen pages; when the loader completes, those
 * handlers are detached and the main window is shown. Unhandled UI-thread exceptions go to a
 * dialog that can ignore them or force an exit, and on exit grid layouts are saved and the loader
 * logs out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;


using NorvaRo;
using NorvaRo.Helpers;
using Garrora.CertificateBuilder.Core.Application;
using Garrora.CertificateBuilder.Shared;
using Garrora.ControlLibrary;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data_Classes.X.Interfaces;
using Garrora.Skynet;
using System.Dynamic;
using NorvaRo.GeneralControls.Design;
using WelviMex.Controls_and_Objects.Models;

namespace WelviMex
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Created when the type initialises and shared by the whole process; OnExit closes every
		/// window it tracks before the base exit runs.
		/// </summary>
		private static WindowManager _WindowManager = new WindowManager();
		public static bool IsUpdateDownloaded = false;

		//  Initial instance
		public static CertificatetionSoftwareLoader Loader { get; private set; } = null;
		/// <summary>
		/// Assigned once in the constructor. Main then fills in the flavour and modes after
		/// construction, so anything reading the modes must run after Main has set them.
		/// </summary>
		public static ApplicationModel ApplicationContainer { get; private set; }

		public static WindowManager WindowManager => _WindowManager;

		public static Boolean DisableCloseConfirm = false;

		/// <summary>
		/// Starts true.
		/// </summary>
		private static bool _IsDesignMode = true;
		public static bool IsDesignMode
		{
			get { return _IsDesignMode; }
			set { _IsDesignMode = value; }
		}

		public App()
		{
			ApplicationContainer = new ApplicationModel();

			// Registering this metadata override a second time for the same type throws in WPF, so
			// App must be constructed only once. The language is taken from the culture in effect
			// before the thread culture is switched to en-GB just below, so element formatting and
			// thread formatting can differ.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			CultureInfo ci = new System.Globalization.CultureInfo("en-GB");
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;

			// The lambdas below read ApplicationContainer each time they are called, not when they
			// are created. That is why the modes Main sets after construction still take effect.
			TCertificateData.HasCertificateNumberFunc = (cert) =>
			{
				// Cloud numbering is checked first, whatever the application mode. For example,
				// ServerCertificateNumber 0 with a null CertificateNumber gives false, and
				// ServerCertificateNumber 5 gives true.
				if (ApplicationContainer.GetAppliationNumberMode == ApplicationCommon.eNumberMode.Cloud)
				{
					if (cert.ServerCertificateNumber > 0)
						return true;
					if (cert.CertificateNumber != null)
						return true;
					return false;
				}
				else if (ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device)
				{
					// In device mode, a certificate counts as numbered only when its device number
					// string has non-whitespace content.
					return !String.IsNullOrWhiteSpace(cert.GetCertNo_DEVICE());
				}
				else
				{
					// In any other mode, only the presence of a CertificateNumber object decides
					// the result.
					if (cert.CertificateNumber != null)
					{
						var valid = cert.CertificateNumber.IsValid;
						return true;
					}
					return false;
				}
			};

			// Queued and regular certificates use separate ApplicationCommon formatters, and both
			// are passed the current application mode.
			XCertificateDataQueued.GetCertificateNumberForDisplayFunc = (IXCertificateData cert) =>
			{
				return ApplicationCommon.GetCertNumber_QUEUED(cert, ApplicationContainer.ApplicationMode);
			};

			XCertificateData.GetCertificateNumberForDisplayFunc = (IXCertificateData cert) =>
			{
				return ApplicationCommon.GetCertNumber(cert, ApplicationContainer.ApplicationMode);
			};

			TCertificateData.GetCertificateNumberForDisplayFunc = (cert) =>
			{
				return ApplicationCommon.GetCertNumber(cert, ApplicationContainer.ApplicationMode);
			};

		}

		/// <summary>
		/// Set the main application theme
		/// </summary>
		static void SetGarroraTheme(Core.eMinorFlavour flavour, eApplicationRunningMode mode)
		{
			// ELLATRA has a separate theme for field devices. Any flavour not listed falls back
			// to the Garrora theme.
			string resource = "";
			// Example: ELLATRA with Field mode loads the field theme, ELLATRA in any other mode
			// loads the standard ELLATRA theme, and Generic ignores the mode.
			switch (flavour)
			{
				case Core.eMinorFlavour.Generic:

					resource = "GarroraCertificate.GenericTheme.xaml";
					break;

				case Core.eMinorFlavour.ELLATRA:

					if (mode != eApplicationRunningMode.Field)
						resource = "GarroraCertificate.ELLATRATheme.xaml";
					else
						resource = "GarroraCertificate.ELLATRATheme_Field.xaml";


					break;

				default:
					resource = "GarroraCertificate.GarroraTheme.xaml";
					break;
			}
			// Runs before the App instance exists, so the skin is in place before any XAML
			// resources are loaded.
			SkinDictionary.UpdateSource(resource);
		}




		/// <summary>
		/// WPF requires the UI thread to be single-threaded apartment, and this custom Main creates
		/// and runs the App on it.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			NorvaRo.CertificateWindowBootstrap.BootstrapWinformsTextRendering();

			bool hasError = false;
			eApplicationRunningMode runMode;
			Core.eMinorFlavour minorFlavour;

			// run PreLoader - Capture Run-Mode from Args & run LM State
			hasError |= !WelviMex.Loader.PreLoader.BeforeAppInit(out minorFlavour);
			// The compound `|=` does not short-circuit, so GetRunningMode still runs and fills
			// runMode even if BeforeAppInit failed; hasError keeps any failure.
			hasError |= !WelviMex.Loader.PreLoader.GetRunningMode(out runMode, args);

			SetGarroraTheme(minorFlavour, runMode);

			//  Set device app version
			if (runMode == eApplicationRunningMode.Field)
				DeviceRequest.GetSyncronisingApplicationVersion = () => { return "1.0.58.2"; };

			//  Initialise common application settings
			if (hasError == false)
			{
				// The App and its static container must exist before the flavour and modes below
				// are written into it.
				app = new App();
				ApplicationContainer.ApplicationMinorFlavour = minorFlavour;
				ApplicationContainer.ArgsRunMode = runMode;
				// A Field running mode maps to Device; every other running mode maps to Office.
				ApplicationContainer.ApplicationMode = runMode == eApplicationRunningMode.Field ? ApplicationCommon.eApplicationMode.Device : ApplicationCommon.eApplicationMode.Office;
				app.InitializeComponent();

				// hasError is false inside this block, so AfterAppInit always runs here.
				hasError = hasError || !WelviMex.Loader.PreLoader.AfterAppInit(app);
			}

			if (hasError == false)
			{
				app.DispatcherUnhandledException += App_DispatcherUnhandledException;
				app.Exit += App_Exit;
				// With this mode, the application shuts down when the window assigned as
				// MainWindow closes. The splash stage therefore has to end through
				// BeginInvokeShutdown or a loader abort rather than by closing a main window.
				app.ShutdownMode = ShutdownMode.OnMainWindowClose;
				app.Run();
				// Runs after Run returns, in addition to the Exit event subscribed above.
				App_Exit(app, null);
			}
		}

		/// <summary>
		/// Persists the layout of every tracked grid instance before logging the loader out.
		/// </summary>
		private static void App_Exit(object sender, ExitEventArgs e)
		{
			foreach (var foxyGrid in FoxyWPFGrid.FoxyInstances)
				foxyGrid.SaveLayout();

			Loader.Logout();
		}

		public static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{

			// The raw exception and its inner exception are shown in plain message boxes first,
			// before the details dialog.
			System.Windows.MessageBox.Show(e.Exception.ToString());
			if (e.Exception.InnerException != null)
				System.Windows.MessageBox.Show(e.Exception.InnerException.ToString());

			// Recovery must be disabled, otherwise there will be an infinite loop of the application trying to recover itself when this exception handler is called
			Garrora.CertificateBuilder.Core.CertificateCore.CertificateRecovery.CertRecoveryEnabled = false;
			// Stays NotSpecified when the error is hidden or the dialog fails, so neither branch
			// below runs. In that case e.Handled remains false and WPF treats the exception as
			// unhandled.
			Views.Auxillary.ExceptionDetails.eResult result = Views.Auxillary.ExceptionDetails.eResult.NotSpecified;
			try
			{
				Views.Auxillary.ExceptionDetails ed = new Views.Auxillary.ExceptionDetails(e.Exception);
				ed.LogError();
				if (ed.HideError == false)
				{
					ed.ShowDialog();
					result = ed.Result;
				}
			}
			catch (Exception exd)
			{
				try
				{
					// Logging failures are swallowed so that the error message and forced exit
					// below still happen.
					TAudit.Write(Garrora.TConst.eAuditLevel.Error, Garrora.TConst.AuditType.General, "App.xaml.cs::App_DispatcherUnhandledException (catch), ex1=" + e.Exception.Message + " ex2=" + exd.Message);
				}
				catch { }

				System.Windows.MessageBox.Show("Error creating exception form" + "\n\n" + exd.ToString(), "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				ForceExit();
			}

			if (result == Views.Auxillary.ExceptionDetails.eResult.Abort)
			{
				try
				{
					TAudit.Write(Garrora.TConst.eAuditLevel.Error, Garrora.TConst.AuditType.General, "Error occured in UIThreadException. User selected Abort. Garrora Certification closing. ex=" + e.Exception.Message);
				}
				catch { }

				ForceExit();
			}

			if (result == Views.Auxillary.ExceptionDetails.eResult.Ignore)
			{
				try
				{
					TAudit.Write(Garrora.TConst.eAuditLevel.Error, Garrora.TConst.AuditType.General, "Error occured in UIThreadException. User selected Ignore. ex=" + e.Exception.Message);
				}
				catch { }

				// Marking the exception handled lets the dispatcher keep running the application.
				e.Handled = true;
			}
		}

		/// <summary>
		/// The finally block guarantees the process terminates with code 0 even if Logout throws.
		/// </summary>
		private static void ForceExit()
		{
			try
			{
				Loader.Logout();
			}
			finally
			{
				Environment.Exit(0);
			}
		}

		#region License handling & EULA acceptance

		public static Boolean LoggedIn = false;


		#endregion

		private void ApplicationStartup(object sender, StartupEventArgs e)
		{

			// Set at startup before any window is created, so later windows pick up the legacy
			// theme.
			DevExpress.Xpf.Core.ApplicationThemeHelper.UseLegacyDefaultTheme = true;

			using (var currentProcess = System.Diagnostics.Process.GetCurrentProcess())
			{
				// Passes the executable file name built from the process name; the using block
				// disposes the process handle afterwards.
				Core.Registry.PatchRegistryIEVersion(currentProcess.ProcessName + ".exe");
			}

			// Handle all w.r.t. primary-key counter management
			TSQLBuild.OnRequestDBPKIncrement += TSQLBuild_OnRequestDBPKIncrement;

			// Handle device-mode sync buffer management
			TBase.OnDeviceModeUpdate += TBase_OnDeviceModeUpdate;

			// Handle device-mode flag request
			TBase.OnIsDeviceRequest += TBase_OnIsDeviceRequest;
			// The T and X data layers share one handler, so both report device mode from the same
			// application mode.
			XBase.OnIsDeviceRequest += TBase_OnIsDeviceRequest;



			//Startup info
			Loader = new CertificatetionSoftwareLoader();
			Loader.OnNetInstall += Loader_OnNetInstall;
			Loader.OnDatabaseConnection += Loader_OnDatabaseConnection;
			Loader.OnLoginEnter += Loader_OnLoginEnter;
			Loader.OnLoaderComplete += Loader_OnLoaderComplete;
			Loader.OnLoaderAbort += Loader_OnLoaderAbort;
			Loader.OnRunningModeSelection += Loader_OnRunningModeSelection;
			Loader.OnRequestFirstTimePin += Loader_OnRequestFirstTimePin;
			Loader.OnRequestFirstTimeUser += Loader_OnRequestFirstTimeUser;
			Loader.OnError += Loader_OnError;
			// Load is called only after every handler is attached, so events it raises during
			// loading reach the splash handlers below.
			Loader.Load();

		}

		private bool TBase_OnIsDeviceRequest()
		{
			return ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device;
		}

		/// <summary>
		/// Only device mode, a non-null object and identity insert not set to On trigger an update.
		/// PreviouslyAllocatedID values of 0 or -1 are treated as unset; for example, an object
		/// with ID 42 and PreviouslyAllocatedID 0 ends with PreviouslyAllocatedID 42. Existing
		/// values of both fields are kept.
		/// </summary>
		private void TBase_OnDeviceModeUpdate(TBase bOject)
		{
			if (ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device)
			{
				if (bOject != null)
				{
					if (bOject.IdentityInsertMode != TBase.eIdentityInsertMode.On)
					{
						if (bOject.PreviouslyAllocatedID == 0 || bOject.PreviouslyAllocatedID == -1)
						{
							bOject.PreviouslyAllocatedID = bOject.ID;
						}
						if (String.IsNullOrWhiteSpace(bOject.OriginatorDBGUID))
						{
							bOject.OriginatorDBGUID = Garrora.Settings.Certification.Device.ClientDBGUID;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the default DBPKIncrementInfo unless a metadata entry for this table allows
		/// negative keys and the app is in device mode. In that case the counter starts at -1000
		/// with increment -1. In office mode the loop scans every entry without changing anything.
		/// </summary>
		private DBPKIncrementInfo TSQLBuild_OnRequestDBPKIncrement(string tableName)
		{
			DBPKIncrementInfo result = new DBPKIncrementInfo();

			foreach (KeyValuePair<Type, Garrora.TConst.ObjectDescription> kv in Garrora.TConst.ObjectMetadata)
			{
				if (kv.Value.DatabaseTable == tableName)
				{
					if (kv.Value.AllowNegativeIncrementPrimaryKey)
					{
						if (ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device)
						{
							result.CounterIncrement = -1;
							result.CounterStart = -1000;
							break;
						}
					}
				}
			}

			return result;
		}

		private void Loader_OnError(Exception ex, string message)
		{
			if (ex is Garrora.Loader.GarroraInitializationException init)
			{
				{   //  Deal with device remote licence error
					if (init.InitializationException == Garrora.Loader.GarroraInitializationException.eInitializationException.LM_ABORT_REMOTELICENCE)
					{
						List<TLicence> licencesOnMachine = TLicence.GetLicencesOnThisMachine();
						// Exactly one licence and one running instance: delete it and retry the
						// running location. More licences, or other instances with at least one
						// licence, open the cleanup page. With zero licences the code falls
						// through to the generic error page.
						if (licencesOnMachine.Count == 1 && CertificatetionSoftwareLoader.GetNumberOfInstancesRunning() == 1)
						{
							foreach (TLicence L in licencesOnMachine)
								L.Delete();

							Loader.DoRunningLocation();
							Loader.frmSplash.SetStatus("Licence error please try again");
							return;
						}
						else if (licencesOnMachine.Count > 0)
						{
							Loader.frmSplash.SetStatus("Licences");
							Loader.frmSplash.LoadPage(new Utilities.SplashScreen.LicenceClean(licencesOnMachine, Loader));
							return;
						}
					}
				}

				{   //  Deal with database connection failure            
					if (init.InitializationException == Garrora.Loader.GarroraInitializationException.eInitializationException.LM_ABORT_NODBCONNECTION)
					{
						Loader.frmSplash.SetStatus(String.Empty);
						// A single known connection gets timeout advice; otherwise the
						// running-mode page is shown with the error text.
						if (Garrora.TDbConfig.KnownConnectionSpecs().Count == 1)
						{
							Loader.frmSplash.LoadPage(new Utilities.SplashScreen.TimeoutAdvice(Loader));
						}
						else
						{
							Loader.frmSplash.LoadPage(new Utilities.SplashScreen.RunningMode(Loader, true, ex == null ? message : ex.Message));
						}
						return;
					}
				}
			}

			Loader.frmSplash.SetStatus("Error");
			// The error text falls back to the message argument when no exception is supplied.
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.RunningMode(Loader, true, ex == null ? message : ex.Message));
		}

		private void Loader_OnRequestFirstTimeUser()
		{
			Loader.frmSplash.SetStatus("Please supply your device credentials");
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.DeviceFirstTimeLogin(Loader));
		}
		private void Loader_OnRequestFirstTimePin()
		{
			Loader.frmSplash.SetStatus("Please enter your pin");
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.DeviceFirstTimePin(Loader));
		}


		private void Loader_OnNetInstall()
		{
			Loader.frmSplash.SetStatus("Installation Type");
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.NetInstall(Loader));
		}

		private void Loader_OnRunningModeSelection()
		{
			Loader.frmSplash.SetStatus("Please select the running mode");
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.RunningMode(Loader, false, String.Empty));
		}

		private void Loader_OnLoaderAbort(string reason)
		{
			// Queued shutdown is used because ShutdownMode waits on a main window that does not
			// exist yet during loading.
			app.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
		}
		public static void HideSplash()
		{
			if (Loader != null)
			{
				if (Loader.frmSplash != null)
				{
					Loader.frmSplash.Close();
					// Nulling the splash makes repeated calls do nothing.
					Loader.frmSplash = null;
				}
			}
		}

		private void Loader_OnLoaderComplete()
		{
			app.MainWindow = new MainWindow();

			// Loader events are detached once the main window exists, so late loader events cannot
			// reload splash pages.
			Loader.OnNetInstall -= Loader_OnNetInstall;
			Loader.OnDatabaseConnection -= Loader_OnDatabaseConnection;
			Loader.OnLoginEnter -= Loader_OnLoginEnter;
			Loader.OnLoaderComplete -= Loader_OnLoaderComplete;
			Loader.OnLoaderAbort -= Loader_OnLoaderAbort;
			Loader.OnRunningModeSelection -= Loader_OnRunningModeSelection;
			Loader.OnRequestFirstTimePin -= Loader_OnRequestFirstTimePin;
			Loader.OnRequestFirstTimeUser -= Loader_OnRequestFirstTimeUser;
			Loader.OnError -= Loader_OnError;

			app.MainWindow.Closing += MainAppWindow_Closing;
			app.MainWindow.Show();
		}

		private static MainWindow mainAppWindow;
		private static App app;

		private void Loader_OnLoginEnter()
		{
			Loader.frmSplash.SetStatus("Please enter your login credentials");
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.Login(Loader));
		}

		private void Loader_OnVerifyApplicationFlavour()
		{

		}


		private void Loader_OnDatabaseConnection(List<string> Connections)
		{
			Loader.frmSplash.SetStatus("Select the database you wish to connect to");
			Loader.frmSplash.LoadPage(new Utilities.SplashScreen.SelectDBConnection(Connections, Loader));
		}

		private static void MainAppWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Any answer other than Yes, including dismissing the box, cancels the close unless
			// DisableCloseConfirm is set.
			if (!DisableCloseConfirm)
			{
				var result = DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(Current.MainWindow, "Are you sure you want to exit the application?", "Shutdown",
					MessageBoxButton.YesNo, MessageBoxImage.Question);

				if (result != MessageBoxResult.Yes)
					e.Cancel = true;
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			WindowManager.CloseAll();
			base.OnExit(e);
		}


		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
		}
	}

}
