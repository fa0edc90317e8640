/*
 * Hosts one certificate for viewing and editing. The constructor stores the loaded certificate,
 * its data record and its template, and Init must then run to set the title and button states, run
 * the schema upgrade in Device mode, build the canvas pages through the Builder, fill the action
 * and print menus, hook the data events, create the two adorners and start recovery. Edits come in
 * through the property map's change event, which takes a record lock and enables Save, and
 * SaveCertificate serialises the builder's map and passes it to Certificate.Save. Paging, zoom and
 * the completion flow share the current page index, the Zoom factor and the combined lock state,
 * and completion ends by rebuilding the menus. Closing asks whether to save, and OnClosed unhooks
 * the handlers and disposes the builder.
 */
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Application;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Calculation;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.CertificateBuilder.Core.Print;
using NorvaRo.Helpers;
using Garrora.ControlLibrary.Banner;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.SystemWindows;
using DevExpress.Xpf.WindowsUI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace NorvaRo.Controls.ApplicationWindows {
	/// <summary>
	/// Interaction logic for CertificateBaseWindow.xaml
	/// </summary>
	public partial class CertificateBaseWindow : GarroraBaseWindow, IGarroraWindow {

		/// <summary>
		/// Maps a TableAction.Description to the window type that
		/// CertificateBuilder_OnRequestApplicationForm creates. RegisterHelperWindow ignores
		/// duplicate keys, so the first registration for a description is the one kept.
		/// </summary>
		public Dictionary<string, Type> KnownHelperWindows = new Dictionary<string, Type>();
		/// <summary>
		/// Maps a lookup's DBObjectType to a custom window type. A type with no entry here falls
		/// back to the generic LookupWindow in CertificateBuilder_OnRequestLookupWindow.
		/// </summary>
		public Dictionary<string, Type> KnownLookupWindows = new Dictionary<string, Type>();
		/// <summary>
		/// The canvas currently shown in CertScroller and the target of every zoom transform. It
		/// stays null until SetPage first receives a valid index, so zoom calls made before then
		/// only change the Zoom value.
		/// </summary>
		private CertCanvas ActivePage;
		/// <summary>
		/// Page index used by the back and forward buttons and by popup removal. MItem_Click sets
		/// it, but SetPage does not, so a call such as SetPage(0) from the build leaves it
		/// unchanged.
		/// </summary>
		private int currentPage;
		/// <summary>
		/// When auto save is switched off, this is what controls if the window saves on navigation
		/// </summary>
		public bool EnabledAutoSave = false;

		/// <summary>
		/// Created once by setupCompleteCertificate and kept collapsed. ToggleLockMode shows it for
		/// completed certificates, and the builder's locked-control mouse-over events are forwarded
		/// to it.
		/// </summary>
		private OverlayAdorner CompleteOverlay;
		/// <summary>
		/// Until setupNotificationAdorner runs near the end of Init, this is null and
		/// UpdateNotificationBanner does nothing, so any notification raised earlier is not shown.
		/// </summary>
		private NotificationAdorner NotificationOverlay;
		/// <summary>
		/// True when the record is locked, complete or queued, or when it is a template or archived
		/// in Office mode, and always when the override is set. For example, an archived and
		/// incomplete record counts as locked in Office mode but not in Device mode.
		/// </summary>
		private bool IsCertificateLocked => (CertificateData != null && (CertificateData.CertificateLocked || CertificateData.Complete || CertificateData.Queued || (CertificateData.IsTemplate && ApplicationMode == ApplicationCommon.eApplicationMode.Office) || (CertificateData.Archived && ApplicationMode == ApplicationCommon.eApplicationMode.Office))) || OverrideCertificateLockValue;

		/// <summary>
		/// Set by the zoom buttons. Once it is true, maximising the window keeps the user's zoom
		/// instead of fitting the page to the screen width.
		/// </summary>
		public bool HasUserSetZoom = false;
		/// <summary>
		/// Recorded at the end of OnStateChanged, so the next state change can tell whether the
		/// window is being restored from maximised.
		/// </summary>
		private WindowState LastWindowState;
		/// <summary>
		/// Created in Init only after the build succeeds, and released in CertificateClosing.
		/// </summary>
		private CertificateRecovery CertificateRecovery { get; set; }

		/// <summary>
		/// Can be set to true if the certificate is Complete, register if you want to edit it
		/// </summary>
		public bool OverrideCertificateLockValue { get; set; }


		// Nav menu variables
		private bool IsNavMenuVisible { get; set; }


		#region Properties

		/// <summary>
		/// Scale applied to ActivePage on both axes. ZoomCert clamps it to the range 0.2 to 5.0,
		/// while SetZoom takes any value.
		/// </summary>
		public float Zoom = 1.0f;
		/// <summary>
		/// Saved by ZoomInOnMaximize and restored when the window returns to Normal from Maximized.
		/// </summary>
		private float ZoomBeforeMaxmize = 1.0f;
		/// <summary>
		/// Serves as the window's DataContext. Raising "CertRef" on it refreshes the certificate
		/// reference shown in the header after a number changes.
		/// </summary>
		private CompleteDateBinder CertificateHeaderBinding { get; set; }

		private Garrora.CertificateBuilder.Core.Certificate Certificate { get; set; }
		/// <summary>
		/// Database record that holds the lock, queue, complete, template, archive and draft flags
		/// that drive the UI. OnClosed sets it to null.
		/// </summary>
		private TCertificateData CertificateData { get; set; }
		/// <summary>
		/// Its Description forms the title, and its SchemaGUID is passed to the builder and to
		/// Certificate.Save.
		/// </summary>
		private TVerifiedTemplate Schema { get; set; }
		/// <summary>
		/// Canvases returned by the builder, one for each page, indexed by page number.
		/// </summary>
		private List<CertCanvas> CertificatePages { get; set; }
		/// <summary>
		/// Callbacks supplied by the host. Numbering, templates, output, spellcheck, history,
		/// reminders and the upgrade are all delegated to them.
		/// </summary>
		internal ExternalCertificateFunctions CertificateFuntions { get; set; }
		/// <summary>
		/// Created by BuildCertificate during Init and disposed and cleared in OnClosed.
		/// </summary>
		private NorvaRo.BuildCertificate.Builder CertificateBuilder { get; set; }
		/// <summary>
		/// Falls back to Device mode when the host supplied no functions or no GetApplicationMode
		/// delegate.
		/// </summary>
		public ApplicationCommon.eApplicationMode ApplicationMode {
			get {
				if(CertificateFuntions != null) {
					if(CertificateFuntions.GetApplicationMode != null) {
						return CertificateFuntions.GetApplicationMode();
					} else {
						return ApplicationCommon.eApplicationMode.Device;
					}
				} else {
					return ApplicationCommon.eApplicationMode.Device;
				}

			}
		}
		public System.Windows.Application HostApplication { get; }

		#endregion


		/// <summary>
		/// Grey level chosen with the background slider. Convert.ToByte needs the product with 255
		/// to lie between 0 and 255, so the value must fall between 0 and 1. A value of 1.0 gives
		/// white.
		/// </summary>
		private double bgColour = 1.0;

		/// <summary>
		/// The base window is keyed by the record's ID, so CertLoadData.CertificateData must not be
		/// null. Building the pages is left to Init, which the caller must invoke after
		/// construction.
		/// </summary>
		public CertificateBaseWindow(CertificateLoadData CertLoadData, ExternalCertificateFunctions CertFunctions) : base(CertLoadData.CertificateData.ID, GarroraBaseWindow.eWindowType.Certificate) {
			InitializeComponent();
			Certificate = CertLoadData.Certificate;
			CertificateData = CertLoadData.CertificateData;
			Schema = CertLoadData.Template;
			CertificateFuntions = CertFunctions;
			// Wraps the data record so that header bindings can read the certificate reference and
			// dates.
			CertificateHeaderBinding = new CompleteDateBinder(CertificateData);
			DataContext = CertificateHeaderBinding;
			// Both handlers pass their work through Dispatcher.Invoke, so these events may be
			// raised from any thread.
			Certificate.OnRaiseCertificateNotification += Certificate_OnRaiseCertificateNotification;
			Certificate.OnSetCertificateNotificationState += Certificate_OnSetCertificateNotificationState;
		}

		public void Init() {
			// Hidden, rather than Collapsed, keeps the button's layout space when no purchase URL
			// is configured.
			if(!String.IsNullOrWhiteSpace(Certificate.Configuration.PurchaseURL)) {
				btnBuyCert.Visibility = System.Windows.Visibility.Visible;
			} else {
				btnBuyCert.Visibility = System.Windows.Visibility.Hidden;
			}

			// The Merlin flavour hides Complete, and btnComplete_Click also returns early for it.
			if(TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Merlin) {
				btnComplete.Visibility = System.Windows.Visibility.Hidden;
			}

			// The title suffix follows a precedence order: locked comes before queued, and queued
			// comes before template. The Office-mode archived check below can replace any of them.
			if(CertificateData.CertificateLocked) {
				Title = String.Format("{0} -[LOCKED]", Schema.Description);
				btnComplete.IsEnabled = false;
			} else if(CertificateData.Queued) {
				Title = String.Format("{0} -[QUEUED]", Schema.Description);
				btnComplete.IsEnabled = false;
				btnActions.IsEnabled = false;
				dp_CertDate.IsEnabled = false;
			} else {
				if(CertificateData.IsTemplate) {
					Title = String.Format("{0} -[Template]", Schema.Description);
				} else {
					Title = Schema.Description;
				}
			}

			if(ApplicationMode == ApplicationCommon.eApplicationMode.Office && CertificateData.Archived) {
				Title = String.Format("{0} -[Uploaded]", Schema.Description);
			}

			// Uses the combined lock, which also covers complete, template and archived records
			// that the title chain above does not disable.
			dp_CertDate.IsEnabled = !IsCertificateLocked;

			// Outside Device mode this assignment replaces the disabling done above. For example,
			// a locked, incomplete certificate in Office mode with QS mode enabled gets an enabled
			// Complete button.
			if(ApplicationMode != ApplicationCommon.eApplicationMode.Device) {
				btnComplete.IsEnabled = Settings.Syncable.IsQSModeEnabled && !CertificateData.Complete;
			} else if(ApplicationMode == ApplicationCommon.eApplicationMode.Device && !CertificateData.Queued && !CertificateData.CertificateLocked) {
				// can't do upgrades locked or in qs mode
				try {
					// The upgrade runs through the host callback. A GarroraLockException means
					// another user holds the lock, so the window drops to read-only instead of
					// upgrading.
					UpgradeCertificateProcess();
				} catch(Core.Exceptions.GarroraLockException) {
					this.Title = String.Format("{0} -[Tempory Lock]", Schema.Description);
					// Setting the override makes IsCertificateLocked true, so BuildCertificate
					// below creates its controls read-only.
					OverrideCertificateLockValue = true;
					btnComplete.IsEnabled = false;
					btnActions.IsEnabled = false;
					dp_CertDate.IsEnabled = false;
					MessageBox.Show("This certificate requires an upgrade to its data schema. We need to lock the certificate to do this." + Environment.NewLine + Environment.NewLine + "There is already a lock on it from another user so we have made it read only until the upgrade can run.", "Read Only", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}

			UpdateNumberVisual();

			// The builder must exist before the menus, the state hook and the adorners, because
			// their handlers use it. Recovery starts last, once the pages exist.
			try {
				BuildCertificate();
				BuildActionMenu();
				BuildPrintMenu();
				HookTBaseEvents();
				// Runs the state handler once by hand, so the Save button matches the record's
				// current state before any change event arrives.
				CertificateData_OnStateChange(CertificateData, CertificateData.State);
				canViewEditButton();
				setupCompleteCertificate();
				setupNotificationAdorner();
				CheckForReminders();

				CertificateRecovery = new CertificateRecovery(Certificate, CertificateData.ID);
				CertificateRecovery.OnRecoveryWriteError += CertificateRecovery_OnRecoveryWriteError;
				CertificateRecovery.Start();

			} finally {
				// The finally block clears the main window's cursor whether the build succeeds or
				// throws, and any exception still reaches the caller.
				if(System.Windows.Application.Current != null) {
					System.Windows.Application.Current.MainWindow.Cursor = null;
				}
			}
		}

		/// <summary>
		/// Looks up the reminders linked to this certificate. When there are any, it writes the
		/// count into the hyperlink and stores the first link's ID1 in its Tag. For example, three
		/// links show "This certificate has 3 reminder(s)", and a click opens the first one.
		/// </summary>
		private void CheckForReminders() {
			var linkList = TLinker.GetList(CertificateData, TLinker.eLinkReason.CertificateReminderToCertificate);
			if(linkList.Count > 0) {
				lbHasReminder.Inlines.Add(new TextBlock() { Text = String.Format("This certificate has {0} reminder(s)", linkList.Count) });
				lbHasReminder.Tag = linkList[0].ID1;
				lbHasReminder.Click += LbHasReminder_Click;
			}
		}

		/// <summary>
		/// Acts only when the Tag holds an int, and does nothing if the host gave no OpenReminder
		/// callback.
		/// </summary>
		private void LbHasReminder_Click(object sender, RoutedEventArgs e) {
			if(sender is Hyperlink link) {
				if(link.Tag is int reminderID) {
					CertificateFuntions?.OpenReminder?.Invoke(reminderID);
				}
			}

		}

		/// <summary>
		/// Does nothing when no host functions exist. Exceptions from the callback propagate, so
		/// Init's GarroraLockException handler can catch them.
		/// </summary>
		private void UpgradeCertificateProcess() {
			if(CertificateFuntions != null) {
				CertificateFuntions.CertificateUpdateProcess(CertificateData);

			}
		}

		/// <summary>
		/// Registrations must happen before the builder requests a helper window, because the
		/// dictionary is read at request time.
		/// </summary>
		public void RegisterHelperWindow(string description, Type windowType) {
			if(!KnownHelperWindows.ContainsKey(description)) {
				KnownHelperWindows.Add(description, windowType);
			}
		}

		public void RegisterLookupWindow(string objectType, Type windowType) {
			if(!KnownLookupWindows.ContainsKey(objectType)) {
				KnownLookupWindows.Add(objectType, windowType);
			}
		}


		private void BuildHelperwindows() {

		}

		#region NotSupported

		/// <summary>
		/// Hides or shows the banner with empty text.
		/// </summary>
		private void Certificate_OnSetCertificateNotificationState(bool visible) {
			this.Dispatcher.Invoke(delegate {
				UpdateNotificationBanner("", visible ? Visibility.Visible : Visibility.Collapsed);
			});
		}

		/// <summary>
		/// Shows the notification text in the banner on the UI thread.
		/// </summary>
		private void Certificate_OnRaiseCertificateNotification(string notification, int disaplyTimeMS) {
			this.Dispatcher.Invoke(delegate {
				UpdateNotificationBanner(notification, System.Windows.Visibility.Visible);
			});
		}

		/// <summary>
		/// Raises a change on the "CertRef" property so header bindings reread the certificate
		/// reference.
		/// </summary>
		public void UpdateNumberVisual() {
			CertificateHeaderBinding?.RaisePropertyChanged("CertRef");
		}

		/// <summary>
		/// Reports a failure to write recovery data in the banner instead of interrupting the user.
		/// </summary>
		private void CertificateRecovery_OnRecoveryWriteError(CertificateRecovery sender, Exception exception) {
			this.Dispatcher.Invoke(delegate {
				UpdateNotificationBanner("Error starting certificate recovery mode, the message was " + exception.Message, System.Windows.Visibility.Visible);
			});
		}

		#endregion

		/// <summary>
		/// Fits the page to the screen width when the user has not set a zoom. For example, a
		/// screen 1920 wide with a 17-pixel scrollbar and a page 800 wide gives a zoom of 1903 /
		/// 800, about 2.38, applied without clamping. The previous zoom is saved first so that
		/// restoring the window can return to it.
		/// </summary>
		private void ZoomInOnMaximize() {
			ZoomBeforeMaxmize = Zoom;
			if(!HasUserSetZoom) {
				Size size = GetScreenSizeForActiveWindowNative();
				double actualW = size.Width - SystemParameters.VerticalScrollBarWidth;
				if(ActivePage != null) {
					double w = ActivePage.ActualWidth;
					double newZoom = actualW / w;
					SetZoom((float)newZoom);
				}
			}
		}

		/// <summary>
		/// this function showing a manual override for unlocking field sets
		/// </summary>
		private void canViewEditButton() {
			// Outside Office mode the edit panel needs the privilege and an UnlockField callback.
			// In Office mode it needs the privilege and a record that is not archived. In either
			// case the panel appears only for completed certificates.
			bool isVisibile = TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanEditCompleteCertificates) && CertificateFuntions.UnlockField != null;


			if(CertificateFuntions.GetApplicationMode() == ApplicationCommon.eApplicationMode.Office) {
				isVisibile = TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanEditCompleteCertificates) && !CertificateData.Archived;
			}

			pnlEditCompleteCertificate.Visibility = isVisibile && CertificateData.Complete ? Visibility.Visible : Visibility.Collapsed;

			if(CertificateData.Complete && isVisibile) {

				// The tooltip is attached only when the panel is visible, and it is placed below
				// the panel.
				ToolTip tt = new ToolTip();
				tt.Content = "This certificate is complete, click the edit button to make changes";
				pnlEditCompleteCertificate.ToolTip = tt;
				tt.HasDropShadow = true;
				tt.Visibility = System.Windows.Visibility.Visible;
				tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				tt.PlacementTarget = pnlEditCompleteCertificate;
			}
		}



		/// <summary>
		/// Passed to the notification adorner as its close action, so closing the banner only
		/// collapses it.
		/// </summary>
		internal void CloseBanner() {
			if(NotificationOverlay != null) {
				NotificationOverlay.SetVisibility(Visibility.Collapsed);
			}
		}

		/// <summary>
		/// Creates the adorner only once. AdornerLayer.GetAdornerLayer must find a layer above
		/// CertificateContent, so this has to run after the content is in a visual tree that has
		/// one.
		/// </summary>
		internal void setupNotificationAdorner() {
			if(NotificationOverlay == null) {
				NotificationOverlay = new NotificationAdorner(CertificateContent, CloseBanner);
				AdornerLayer.GetAdornerLayer(CertificateContent).Add(NotificationOverlay);
			}
		}

		/// <summary>
		/// Sets the visibility and then the text. An empty text with Collapsed is the usual way to
		/// clear the banner.
		/// </summary>
		internal void UpdateNotificationBanner(string text, Visibility visiblilty) {
			if(NotificationOverlay != null) {
				NotificationOverlay.SetVisibility(visiblilty);
				NotificationOverlay.SetNotificationText(text);
			}
		}

		/// <summary>
		/// Created once and left collapsed. It becomes visible only through ToggleLockMode.
		/// </summary>
		internal void setupCompleteCertificate() {
			if(CompleteOverlay == null) {
				CompleteOverlay = new OverlayAdorner(CertificateContent, Certificate, this, CertificateData.ID, CertificateData);
				AdornerLayer.GetAdornerLayer(CertificateContent).Add(CompleteOverlay);
				CompleteOverlay.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Applies only to completed certificates. Showing the overlay enters edit mode and prompts
		/// for a control, and hiding it clears the prompt.
		/// </summary>
		public void ToggleLockMode() {
			if(CertificateData.Complete && CompleteOverlay != null) {
				if(CompleteOverlay.Visibility == Visibility.Visible) {
					CompleteOverlay.Visibility = Visibility.Collapsed;
					UpdateNotificationBanner("", Visibility.Collapsed);
				} else {
					CompleteOverlay.Visibility = Visibility.Visible;
					UpdateNotificationBanner("You are currently in edit mode, please select the control you wish to edit.", System.Windows.Visibility.Visible);
				}
			}
		}



		/// <summary>
		/// Colours the title bar and both borders with the configured BaseColour, which
		/// BrushConverter parses and which is then cast to SolidColorBrush. Any template part that
		/// is missing is skipped.
		/// </summary>
		public override void OnApplyTemplate() {
			Grid g = this.GetTemplateChild("PART_WindowTitleBar") as Grid;
			Border border = this.GetTemplateChild("PART_Border") as Border;
			Border winborder = this.GetTemplateChild("PART_WindowBorder") as Border;
			var bc = new BrushConverter();
			var r = (SolidColorBrush)bc.ConvertFrom(Certificate.Configuration.BaseColour);

			if(g != null) {
				g.Background = r;
			}

			if(border != null) {
				border.BorderBrush = r;
			}

			if(winborder != null) {
				winborder.BorderBrush = r;
			}
			base.OnApplyTemplate();
		}

		/// <summary>
		/// Clears and rebuilds the menu from scratch, so it can run again after completion changes
		/// the lock state. Items are added in this order: property actions, then a separator only
		/// if there were actions, then the template items, the numbering items, spellcheck and
		/// history.
		/// </summary>
		public void BuildActionMenu() {
			MenuItem mi;
			btnActions.Items.Clear();

			if(Certificate != null) {

				bool isSep = false;

				// Each action item carries its definition in Tag, which MiAction_Click reads back.
				// The items are disabled when the certificate is locked.
				foreach(PropertyActionMenuItem pmi in Certificate.PropertyActions) {
					isSep = true;
					MenuItem mic = new MenuItem();
					mic.Header = pmi.Title;
					mic.Tag = pmi;
					mic.Click += MiAction_Click;
					mic.IsEnabled = !IsCertificateLocked;
					btnActions.Items.Add(mic);
				}

				if(isSep) {
					Separator s = new Separator();
					btnActions.Items.Add(s);
				}

				if(TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanCreateCertificateTemplates)) {
					mi = new MenuItem();
					mi.Header = "Create Template";
					mi.Tag = "Template";
					mi.Click += MiCreateTemplate_Click;
					btnActions.Items.Add(mi);
				}

				mi = new MenuItem();
				mi.Header = "Apply Template";
				mi.Tag = "Temaplte";
				mi.Click += MnuApplyTemplate_Click;
				mi.IsEnabled = !IsCertificateLocked;
				btnActions.Items.Add(mi);

				// Numbering items appear only in the CertRunnerCentral flavour for users with the
				// privilege, and only one of apply or remove is added, depending on whether a
				// number exists.
				if(TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanAssignCertificateNumbers) && TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.CertRunnerCentral) {
					Separator s = new Separator();
					btnActions.Items.Add(s);
					if(!CertificateData.HasCertificateNumber()) {
						mi = new MenuItem();
						mi.Header = "Apply Cert Number";
						mi.Tag = "Number";
						mi.Click += MiApplyNumber_Click;
						// With no host functions, the null-conditional comparison is false, so the
						// item is disabled.
						mi.IsEnabled = CertificateFuntions?.GetRegistrationStatus() == ApplicationCommon.eRegistrationStatus.Registered && !IsCertificateLocked;

						btnActions.Items.Add(mi);
					} else if(CertificateData.HasCertificateNumber()) {
						mi = new MenuItem();
						mi.Header = "Remove Cert Number";
						mi.Tag = "Number";
						mi.Click += MiRemoveNumber_Click;
						mi.IsEnabled = CertificateFuntions?.GetRegistrationStatus() == ApplicationCommon.eRegistrationStatus.Registered && !IsCertificateLocked;
						btnActions.Items.Add(mi);
					}
				}

				mi = new MenuItem();
				mi.Header = "Spellcheck Certificate";
				mi.Click += MiSpellcheck_Click;
				mi.IsEnabled = CertificateFuntions?.GetRegistrationStatus() == ApplicationCommon.eRegistrationStatus.Registered && !IsCertificateLocked;
				btnActions.Items.Add(mi);

				// History is always enabled, even on locked certificates.
				mi = new MenuItem();
				mi.Header = "Certificate History";
				mi.Click += MiCertHistory_Click;
				btnActions.Items.Add(mi);
			}
		}

		/// <summary>
		/// Does nothing if the host gave no ViewCertHistory callback.
		/// </summary>
		private void MiCertHistory_Click(object sender, RoutedEventArgs e) {
			CertificateFuntions.ViewCertHistory?.Invoke(CertificateData.ID);
		}

		/// <summary>
		/// Writes the serialised property map to the file the user picks. Write errors are shown in
		/// a message box instead of being thrown.
		/// </summary>
		private void MiExportJson_Click(object sender, RoutedEventArgs e) {
			String output = PropertyMap.SerializeMap(Certificate.Map);

			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Json Files (*.json)|*.json";
			var reply = sfd.ShowDialog();
			if(reply == true) {
				try {
					File.WriteAllText(sfd.FileName, output);
				} catch(Exception ex) {
					MessageBox.Show(ex.ToString());
				}
			}
		}

		/// <summary>
		/// The banner is raised before the host starts the spellcheck, so the user sees it while
		/// the check runs.
		/// </summary>
		private void MiSpellcheck_Click(object sender, RoutedEventArgs e) {
			UpdateNotificationBanner("Spellchecker is running", Visibility.Visible);
			CertificateFuntions?.RequestSpellcheckStart(Certificate, CertificateBuilder);
		}


		/// <summary>
		/// Passes the recovery object and the schema version so the host can apply the template
		/// against the current data.
		/// </summary>
		private void MnuApplyTemplate_Click(object sender, RoutedEventArgs e) {
			CertificateFuntions.ApplyTemplate(Certificate, CertificateData, CertificateRecovery, Schema.SchemaVersion);
		}
		/// <summary>
		/// Rebinds every control bound to the property's name and refreshes its value. Typed combo
		/// boxes then reselect their first item.
		/// </summary>
		private void RefreshAction(GarroraProperty cp, Garrora.CertificateBuilder.Core.Certificate c) {

			var controls = CertificateBuilder.FindControls(cp.PropertyName);
			if(controls != null) {
				foreach(IHasBinding ctrl in controls) {
					ctrl.SetBinding(cp);
					ctrl.RefreshBinding();

					if(ctrl is CertTypedComboBox c2) {
						c2.SelectFirstItem();
					}
				}
			}
		}

		/// <summary>
		/// The set means that a property name appearing more than once in the map is refreshed
		/// once, using its first occurrence.
		/// </summary>
		public void RefreshAllBindings() {
			HashSet<string> refreshedProperties = new HashSet<string>();
			foreach(GarroraProperty cp in Certificate.Map.PropertiesValues) {
				if(!refreshedProperties.Contains(cp.PropertyName)) {
					RefreshAction(cp, Certificate);
					refreshedProperties.Add(cp.PropertyName);
				}
			}
		}

		/// <summary>
		/// After the host removes the number, the header is refreshed so the old reference
		/// disappears.
		/// </summary>
		private void MiRemoveNumber_Click(object sender, RoutedEventArgs e) {
			CertificateFuntions.RemoveNumber(CertificateData, Certificate);
			CertificateHeaderBinding?.RaisePropertyChanged("CertRef");
		}


		/// <summary>
		/// Users with the privilege, on a certificate with print modes, get a dropdown filtered by
		/// state: completed certificates list the Complete and Both modes, and others list the
		/// Draft and Both modes. For example, a completed certificate with the modes Draft,
		/// Complete and Both shows two entries. Otherwise a plain Print button is shown, but only
		/// to users with the privilege.
		/// </summary>
		private void BuildPrintMenu() {
			bool hasPriv = TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanOutputCertificates);

			if(Certificate != null) {
				if(Certificate.Configuration.PrintModes.Count > 0 & hasPriv) {
					btnPrint.Visibility = Visibility.Hidden;
					btnPrint_Options.Visibility = Visibility.Visible;
					btnPrint_Options.Items.Clear();

					foreach(CertificatePrintMode printMode in Certificate.Configuration.PrintModes) {
						if(CertificateData.Complete) {
							if(printMode.PrintMode == CertificatePrintMode.ePrintMode.Complete || printMode.PrintMode == CertificatePrintMode.ePrintMode.Both) {
								MenuItem printMenuItem = PrintMenuCreate(printMode);
								btnPrint_Options.Items.Add(printMenuItem);
							}
						} else {
							if(printMode.PrintMode == CertificatePrintMode.ePrintMode.Draft || printMode.PrintMode == CertificatePrintMode.ePrintMode.Both) {
								MenuItem printMenuItem = PrintMenuCreate(printMode);
								btnPrint_Options.Items.Add(printMenuItem);
							}
						}
					}
				} else {
					btnPrint.Visibility = hasPriv ? Visibility.Visible : Visibility.Collapsed;
					btnPrint_Options.Visibility = Visibility.Hidden;
				}

				// Both controls are disabled without the privilege, whichever of them is visible.
				btnPrint.IsEnabled = hasPriv;
				btnPrint_Options.IsEnabled = hasPriv;
			}
		}

		private MenuItem PrintMenuCreate(CertificatePrintMode mode) {
			MenuItem printMenuItem = new MenuItem() { Header = mode.Title, Tag = mode };
			printMenuItem.Click += MiPrintItem_Click;
			return printMenuItem;
		}

		/// <summary>
		/// Saves first so the output includes unsaved edits. The file name is ShortCode-CertNo.pdf,
		/// for example "ABC-42.pdf" for short code ABC and number 42.
		/// </summary>
		private void MiPrintItem_Click(object sender, RoutedEventArgs e) {
			var mi = sender as MenuItem;
			if(mi != null) {
				var printMode = mi.Tag as CertificatePrintMode;
				if(!string.IsNullOrWhiteSpace(Certificate.Configuration.PrintTemplateFilename)) {
					SaveCertificate();
					CertificateFuntions.OutputCertificate(Certificate, CertificateData, eOutputMode.Print, String.Format("{0}-{1}.pdf", CertificateData.ShortCode, CertificateData.CertNo), printMode);
				} else {
					DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("No print template found for this certificate. " + Environment.NewLine + "Please check for certificates updates from the help menu.", "Missing Print Template", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		private void MiApplyNumber_Click(object sender, RoutedEventArgs e) {
			ApplyNumber();
		}

		/// <summary>
		/// In Edit state the user must save first. Any answer except Yes, including No and Cancel,
		/// aborts the template creation.
		/// </summary>
		private void MiCreateTemplate_Click(object sender, RoutedEventArgs e) {
			bool okToContinue = true;

			if(CertificateData.State == eState.Edit) {
				if(MessageBox.Show("You need to save your changes before creating a template, would you like to save your changes now?", "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes) {
					okToContinue = false;
				} else {
					SaveCertificate();
				}
			}

			if(okToContinue) {
				CertificateFuntions.CreateTemplate(CertificateData.ID);
			} else {
				MessageBox.Show("Template creation aborted!", "Abort", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}



		/// <summary>
		/// PopulateFields writes the action's value under its root property and then has the
		/// builder reload every control, after a confirmation when the action asks for one.
		/// ShowMaxZs opens the helper window registered as "MaxZsTables" through the same path that
		/// table actions use.
		/// </summary>
		private void MiAction_Click(object sender, RoutedEventArgs e) {
			MenuItem mic = sender as MenuItem;
			if(mic != null && mic.Tag is PropertyActionMenuItem actionItem) {
				switch(actionItem.ActionType) {
					case PropertyActionMenuItem.ePropertyActionType.PopulateFields:
						bool okToContinue = true;
						if(actionItem.RequestUserConfirmation) {
							if(MessageBox.Show(String.Format("Are you sure you would like to perform the {0} action?", actionItem.Title), "Action", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes) {
								okToContinue = false;
							}
						}

						if(okToContinue) {
							Certificate.Map.ApplyValueTo(actionItem.ActionValue, actionItem.RootProperty, Certificate);
							CertificateBuilder.RefreshData();
						}
						break;
					case PropertyActionMenuItem.ePropertyActionType.ApplyDefinition:
						break;
					case PropertyActionMenuItem.ePropertyActionType.ShowMaxZs:
						object res = new object();
						CertificateBuilder_OnRequestApplicationForm(new TableAction { Description = "MaxZsTables" }, ref res);
						break;
				}

			}
		}


		private void CertificateBaseWindow_SizeChanged(object sender, SizeChangedEventArgs e) {
		}

		/// <summary>
		/// Maximising fits the page to the screen. Returning to Normal restores the zoom saved
		/// before maximising, or otherwise reapplies the current zoom. Minimising only records the
		/// state.
		/// </summary>
		protected override void OnStateChanged(EventArgs e) {

			base.OnStateChanged(e);

			if(WindowState == WindowState.Maximized) {
				ZoomInOnMaximize();

			} else if(WindowState == WindowState.Normal) {
				if(LastWindowState == WindowState.Maximized) {
					SetZoom(ZoomBeforeMaxmize);
				} else {
					SetZoom(Zoom);
				}
			}

			LastWindowState = WindowState;
		}




		/// <summary>
		/// The state hook keeps the Save button in step with the record. CertificateClosing removes
		/// the state hook again.
		/// </summary>
		private void HookTBaseEvents() {
			CertificateData.OnStateChange += CertificateData_OnStateChange;
			CertificateData.OnLockError += CertificateData_OnLockError;
		}

		private void CertificateData_OnLockError(TBase sender, TLockErrorArgs e) {
			Console.WriteLine("");
		}

		/// <summary>
		/// Prompts only when there are edits or the record is a draft. Yes saves, and Cancel keeps
		/// the window open. No cancels the changes and writes a history entry, after first deleting
		/// any reserved custom number from a draft or a record that was never stored.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			if(CertificateData.State == eState.Edit || CertificateData.IsDraft) {
				MessageBoxResult mbr = MessageBox.Show("Would you like to save your changes before closing?", "Save", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if(mbr == MessageBoxResult.Yes) {
					btnSave_Click(null, null);
				} else if(mbr == MessageBoxResult.Cancel) {
					e.Cancel = true;
				} else if(mbr == MessageBoxResult.No) {
					if(Certificate.Configuration.SupportsCustomNumbers) {
						if(CertificateData.IsDraft || !CertificateData.IsInDB()) {
							if(CertificateData.CertificateNumber != null) {
								CertificateData.CertificateNumber.Delete();
							}
						}
					}
					CertificateData.Cancel();
					TCertificateHistory.Write(CertificateData.ID, "User chose not to save changes when closing cert.", TCertificateHistory.eCertificateHistoryType.DidNotSave);
				}
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// Only the left Ctrl key triggers the save. The key is still passed to the base class and
		/// is not marked handled.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			if(e.Key == Key.S && Keyboard.IsKeyDown(Key.LeftCtrl)) {
				SaveCertificate();
			} else if(e.Key == Key.F7) {
				MiSpellcheck_Click(null, null);
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// CertificateClosing must run first, because it reads Certificate and CertificateData
		/// before they are set to null here. The builder is disposed before its handlers are
		/// removed.
		/// </summary>
		protected override void OnClosed(EventArgs e) {
			CertificateClosing();
			CertificateBuilder.Dispose();
			Certificate = null;
			CertificateData = null;

			CertificateBuilder.OnRequestApplicationForm -= CertificateBuilder_OnRequestApplicationForm;
			CertificateBuilder.OnMouseOverLockedControl -= CertificateBuilder_OnMouseOverLocedControl;
			CertificateBuilder.OnRequestLookupWindow -= CertificateBuilder_OnRequestLookupWindow;
			CertificateBuilder = null;
			base.OnClosed(e);
		}

		/// <summary>
		/// Save is enabled in Edit state, or for any draft even when it has no changes.
		/// </summary>
		private void CertificateData_OnStateChange(object sender, eState state) {
			bool isDraft = false;
			if(sender is TCertificateData) {
				isDraft = ((TCertificateData)sender).IsDraft;
			}
			btnSave.IsEnabled = state == eState.Edit | isDraft;
		}

		/// <summary>
		/// Removes the handlers added by the constructor, by BuildCertificate and by
		/// HookTBaseEvents, closes recovery and disposes the map. The null checks allow it to run
		/// when parts of Init never ran.
		/// </summary>
		public override void CertificateClosing() {
			if(CertificateRecovery != null) {
				CertificateRecovery.OnRecoveryWriteError -= CertificateRecovery_OnRecoveryWriteError;
				CertificateRecovery.CertificateClose();
			}

			if(Certificate != null) {
				Certificate.Map.OnCertificatePropertyChanged -= Map_OnCertificatePropertyChanged;
				Certificate.Map.Dispose();

				Certificate.OnRaiseCertificateNotification -= Certificate_OnRaiseCertificateNotification;
				Certificate.OnSetCertificateNotificationState -= Certificate_OnSetCertificateNotificationState;
			}

			if(CertificateData != null) {
				CertificateData.OnStateChange -= CertificateData_OnStateChange;
			}
		}

		/// <summary>
		/// Creates one bold, clickable header for each page definition, tagged with the definition,
		/// followed by one indented line for each of its sections.
		/// </summary>
		private void ProcessNavigation() {
			StackPanel sp = new StackPanel();
			sp.Orientation = Orientation.Vertical;
			foreach(var section in CertificateBuilder.PageDefinitions) {
				var tbHeader = new TextBlock() { Text = section.Title, FontWeight = FontWeights.Bold, Tag = section, Cursor = Cursors.Hand, ForceCursor = true, Padding = new Thickness(0, 5, 0, 5) };
				tbHeader.MouseLeftButtonUp += TbHeader_MouseLeftButtonUp;
				sp.Children.Add(tbHeader);

				foreach(var item in section.Sections) {
					var tbItem = new TextBlock() { Text = item.Title, Padding = new Thickness(10, 5, 0, 5) };
					sp.Children.Add(tbItem);
				}
			}
		}

		/// <summary>
		/// Clicking a header that is tagged with a page definition toggles the navigation menu.
		/// </summary>
		private void TbHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if(sender is TextBlock && ((TextBlock)sender).Tag != null) {
				TextBlock senderControl = (TextBlock)sender;
				if(senderControl.Tag is Builder.PageDefinition) {
					Builder.PageDefinition pd = (Builder.PageDefinition)senderControl.Tag;
					ToggleNav();
				}
			}
		}


		/// <summary>
		/// Creates a read-only builder when the certificate is locked. The handlers are attached
		/// before BuildCertificate runs, so events raised during the build, such as OnPageOneReady,
		/// are received. Page 0 is shown again afterwards, and a message appears when the builder
		/// produced no pages.
		/// </summary>
		private void BuildCertificate() {
			CertificateBuilder = new NorvaRo.BuildCertificate.Builder(Certificate, Schema.SchemaGUID, Certificate.Map, IsCertificateLocked | OverrideCertificateLockValue, CertificateData?.ID);
			CertificateBuilder.SetBuildingCertificateData(CertificateData);
			CertificateBuilder.OnRequestApplicationForm += CertificateBuilder_OnRequestApplicationForm;
			CertificateBuilder.OnMouseOverLockedControl += CertificateBuilder_OnMouseOverLocedControl;
			CertificateBuilder.OnRequestLookupWindow += CertificateBuilder_OnRequestLookupWindow;
			CertificateBuilder.OnPageOneReady += CertificateBuilder_OnPageOneReady;
			CertificateBuilder.OnRequestAdderWindow += CertificateBuilder_OnRequestAdderWindow;
			CertificateBuilder.BuildCertificate(Builder.eBuildMode.Canvas);

			// Map events are hooked only after the build, so filling controls during the build
			// does not trigger the lock-and-save path.
			Certificate.Map.HookEvents();
			Certificate.Map.OnCertificatePropertyChanged += Map_OnCertificatePropertyChanged;

			CertificatePages = CertificateBuilder.GetAsCanvas();

			if(CertificatePages.Count > 0) {
				SetPage(0);
			} else {
				MessageBox.Show("No certificate Pages Found!");
			}
		}

		/// <summary>
		/// Builds a temporary map from the type's properties and pre-fills the mapped property from
		/// the root property. The autonumber property gets the list's current maximum plus one, so
		/// existing rows numbered up to 7 give the new row 8. On OK, the new row is appended to the
		/// bound list, the mapped value is written back to the root property, and the bound
		/// controls and group numbers are refreshed.
		/// </summary>
		private void CertificateBuilder_OnRequestAdderWindow(TypeAdderDefinition definition, Builder builder, GarroraProperty rootProperty, string mappingValues) {
			AuxViewWindow auxWindow = new AuxViewWindow();
			PropertyMap map = new PropertyMap();
			// definition.Type must name a type in Certificate.Types, because the loop below reads
			// the found type's properties.
			var type = Certificate.Types.Find(o => o.TypeName == definition.Type);
			foreach(var prop in type.TypeProperties) {
				var val = GarroraProperty.Create(prop.PropertyName, prop.DataType, prop.DBObjectType);
				if(val.PropertyName == mappingValues && rootProperty != null) {
					val.setValue(rootProperty.getValue(), false);
				}
				map.PropertiesValues.Add(val);
			}

			GarroraProperty boundProperty = Certificate.Map.FindProperty(definition.CertificateProperty);
			if(boundProperty != null) {

				List<GarroraListRow> ls = boundProperty.getValue() as List<GarroraListRow>;
				if(ls != null) {
					var autoProperty = type.TypeProperties.Find(o => o.DataType == "AUTONUMBER");
					if(autoProperty != null) {
						var ap = new AutoNumberProcessor(Certificate, ls, autoProperty);
						int newAutoID = ap.GetMaxAutoNumberValue(autoProperty.PropertyName);

						var foundAuto = map.FindProperty(autoProperty.PropertyName);
						if(foundAuto != null) {
							foundAuto.setValue(newAutoID + 1, false);
						}
					}
				}
			}


			// A separate, unlocked builder renders the aux view over the temporary map. Only
			// lookups are wired to it, so edits stay in that map until OK is pressed.
			Builder contentBuilder = new Builder(builder.Cert, builder.Cert.Configuration.ConfigGUID, map, false, CertificateData?.ID);
			contentBuilder.OnRequestLookupWindow += CertificateBuilder_OnRequestLookupWindow;
			contentBuilder.BuildCertificateWindow(Builder.eBuildMode.Canvas, definition.AuxView);

			auxWindow.Title = definition.WindowTitle;
			auxWindow.Init(contentBuilder.getViewWindow(definition.AuxView));

			var result = auxWindow.ShowDialog();
			if(result == true) {
				if(boundProperty != null) {
					List<GarroraListRow> ls = boundProperty.getValue() as List<GarroraListRow>;
					if(ls != null) {
						GarroraListRow nr = new GarroraListRow();
						// The row takes its columns from the type definition before the values
						// from the temporary map are copied into it.
						nr.BuildRowFromParent(type, null);

						foreach(var prop in map.PropertiesValues) {
							nr.SetPropertyValue(prop.PropertyName, prop.getValue());
							if(prop.PropertyName == mappingValues && rootProperty != null) {
								rootProperty.setValue(prop.getValue());
							}
						}

						ls.Add(nr);

						var targetControls = builder.FindControls(definition.CertificateProperty);
						foreach(IHasBinding ctrl in targetControls) {
							ctrl.RefreshBinding();
						}

						// Group numbering runs only when the first control bound to the list is a
						// CertTable whose binding defines a group.
						if(targetControls.Count > 0) {
							var controlValue = targetControls[0] as CertTable;
							if(controlValue != null) {
								GroupProcessor gp = new GroupProcessor(Certificate, ls, controlValue.ControlDescriptor.Binding);
								if(gp.HasGroup()) {
									gp.ProcessGroupNumbers(nr);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the first page as soon as the builder reports it ready.
		/// </summary>
		private void CertificateBuilder_OnPageOneReady(CertCanvas canvas) {
			SetPage(0);
		}


		/// <summary>
		/// Lets the complete overlay target the control under the mouse when the certificate is
		/// being edited after completion.
		/// </summary>
		private void CertificateBuilder_OnMouseOverLocedControl(FrameworkElement control, NorvaRo.BuildCertificate.LockPackage package) {
			if(CompleteOverlay != null) {
				CompleteOverlay.SetupSelectedControl(control, package);
			}
		}

		/// <summary>
		/// A registered window is shown only if it implements ILookupWindow, which receives the
		/// selection handler and is initialised with the process, the control information and the
		/// map. The handler is removed again after an OK result.
		/// </summary>
		public void CertificateBuilder_OnRequestLookupWindow(LookupProcess process, ControlLookupInfo cInfo, Builder.OnItemSelectedHandler selectedItemHandler, PropertyMap pMap) {
			if(KnownLookupWindows.ContainsKey(cInfo.DBObjectType)) {
				var t = KnownLookupWindows[cInfo.DBObjectType];
				// Only types that derive directly from Window or GarroraBaseWindow are shown. Any
				// other registered type is silently ignored.
				if(t.BaseType == typeof(Window) || t.BaseType == typeof(GarroraBaseWindow)) {

					Window w = (Window)Activator.CreateInstance(t);
					w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					var sw = w as ILookupWindow;
					if(sw != null) {
						sw.OnItemSelected += selectedItemHandler;
						sw.Init(process, cInfo, pMap);
						var reply = w.ShowDialog();
						if(reply == true) {
							sw.OnItemSelected -= selectedItemHandler;
						}
					}
				}
			} else {
				// The generic lookup is used for any DBObjectType without a registered window.
				LookupWindow lw = new LookupWindow(process, cInfo);
				lw.Init(pMap);
				lw.OnItemSelected += selectedItemHandler;
				var reply = lw.ShowDialog();
				if(reply == true) {
					lw.OnItemSelected -= selectedItemHandler;
				}
			}
		}

		/// <summary>
		/// Returns true only when a registered plain window that implements IResultHelperWindow
		/// closes with OK. In that case the result is passed back through the ref parameter, and
		/// the change handler runs so the record is locked and Save is enabled. The AppShell path
		/// writes the "_DBD_PreLoad" recovery entry and invokes the shell on the certificate,
		/// returning false.
		/// </summary>
		public bool CertificateBuilder_OnRequestApplicationForm(TableAction action, ref object result) {
			bool ok = false;
			if(KnownHelperWindows.ContainsKey(action.Description)) {
				var t = KnownHelperWindows[action.Description];
				if(t.BaseType == typeof(Window) || t.BaseType == typeof(GarroraBaseWindow)) {
					// regular window
					Window w = (Window)Activator.CreateInstance(t);
					w.WindowStartupLocation = WindowStartupLocation.CenterScreen;

					bool okToContinue = true;

					// Source data that can carry a certificate ID receives this record's ID before
					// the window is initialised.
					if(action.SourceData is ICertificateSourceData csd) {
						csd.CertificateID = CertificateData.ID;
					}

					// Init can veto the window by setting okToContinue to false, and then the
					// window is never shown.
					if(w is IResultHelperWindow) {
						((IResultHelperWindow)w).Init(action.SourceData, CertificateFuntions, ref okToContinue);
					}

					if(okToContinue) {
						var reply = w.ShowDialog();
						if(reply == true && w is IResultHelperWindow) {
							result = ((IResultHelperWindow)w).Result;
							Map_OnCertificatePropertyChanged(null);
							ok = true;
						}
					}
				} else if(t == typeof(NorvaRo.BuildCertificate.AppShell)) {
					NorvaRo.BuildCertificate.AppShell as2 = (NorvaRo.BuildCertificate.AppShell)Activator.CreateInstance(t);
					this.CertificateRecovery.QuickWrite("_DBD_PreLoad");
					as2.Invoke(this.Certificate);
				}
			}
			return ok;
		}

		/// <summary>
		/// Removes a popup from the canvas at currentPage, so it relies on that index matching the
		/// page that is shown.
		/// </summary>
		private void OnUserPopupWindowClosed(StackPanel uc) {
			CertificatePages[currentPage].Children.Remove(uc);
		}

		/// <summary>
		/// Places the popup at the element's top-left corner, expressed in this window's
		/// coordinates, and gives it the element's width.
		/// </summary>
		private void OnUserPopupWindowPosition(StackPanel uc, FrameworkElement fe) {
			Point pos = fe.TransformToAncestor(this).Transform(new Point(0, 0));
			Canvas.SetTop(uc, pos.Y);
			Canvas.SetLeft(uc, pos.X);
			uc.SetValue(FrameworkElement.WidthProperty, fe.ActualWidth);
		}


		/// <summary>
		/// Every property change tries to take the record lock, and a successful lock enables Save.
		/// AlreadyLocked reloads the stored JSON into the builder, which discards the local edit.
		/// OutOfDate with a cancelled prompt reverts the changed property and refreshes its
		/// controls. Both paths then resync the Save button.
		/// </summary>
		private void Map_OnCertificatePropertyChanged(GarroraProperty property) {
			try {
				if(CertificateData.Lock()) {
					btnSave.IsEnabled = true;
				}
				// The return is inside the try, so only a GarroraLockException from Lock reaches
				// the handlers below.
				return;
			} catch(Core.Exceptions.GarroraLockException lerr) {
				TLockErrorArgs lerg = new TLockErrorArgs(lerr);
				Utils.LockMessage(CertificateData, lerg);
				if(lerr.ErrorNumber == Core.eLockExceptionType.AlreadyLocked) {
					CertificateBuilder.BindMap(PropertyMap.DeserializePropertyMap(CertificateData.CertificateJson));
					CertificateData_OnStateChange(CertificateData, CertificateData.State);
				} else if(lerr.ErrorNumber == Core.eLockExceptionType.OutOfDate) {
					if(lerg.Cancel) {
						if(property != null) {
							// reset
							property.RevertToOriginalValue(false);
							var controls = CertificateBuilder.GetControlFromProperty(property.PropertyName);
							foreach(IHasBinding c in controls) {
								c.RefreshBinding();
							}
						}
						CertificateData_OnStateChange(CertificateData, CertificateData.State);
					}
				}
			}
		}

		/// <summary>
		/// Shows or hides the navigation menu when its collapse button is clicked.
		/// </summary>
		private void btnNavCollapse_Click(object sender, RoutedEventArgs e) {
			ToggleNav();
		}

		/// <summary>
		/// Flips the flag and prepares a 0.3-second ease-in margin animation between a left offset
		/// of -175 and 0, in the direction the flag now indicates.
		/// </summary>
		private void ToggleNav() {
			IsNavMenuVisible = !IsNavMenuVisible;

			ThicknessAnimation ta = new ThicknessAnimation();
			ta.Duration = TimeSpan.FromSeconds(0.3);
			ta.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseIn };
			if(IsNavMenuVisible) {
				ta.From = new Thickness(-175, 0, 0, 0);
				ta.To = new Thickness(0, 0, 0, 0);
			} else {
				ta.From = new Thickness(0, 0, 0, 0);
				ta.To = new Thickness(-175, 0, 0, 0);
			}
		}

		/// <summary>
		/// Prints with no print mode after saving, and shows a message instead when no print
		/// template is configured.
		/// </summary>
		private void btnPrint_Click(object sender, RoutedEventArgs e) {
			if(!string.IsNullOrWhiteSpace(Certificate.Configuration.PrintTemplateFilename)) {
				SaveCertificate();
				CertificateFuntions?.OutputCertificate(Certificate, CertificateData, eOutputMode.Print, String.Format("{0}-{1}.pdf", CertificateData.ShortCode, CertificateData.CertNo), null);
			} else {
				DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("No print template found for this certificate. " + Environment.NewLine + "Please check for certificates updates from the help menu.", "Missing Print Template", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}


		private void btnSave_Click(object sender, RoutedEventArgs e) {
			SaveCertificate();
		}

		/// <summary>
		/// The first save turns on auto-save for page changes. The builder's map is serialised, and
		/// the draft flag is read before Certificate.Save so that the Save button can be resynced
		/// when saving ends the draft.
		/// </summary>
		public void SaveCertificate() {
			// Organisation mode always saves, even when nothing is modified, and so does a draft.
			if(CertificateData.State == eState.Edit || CertificateData.IsDraft || ApplicationMode == ApplicationCommon.eApplicationMode.Office) { // forcibly make an update if in organisation mode
				EnabledAutoSave = true;
				string tmp = PropertyMap.SerializeMap(CertificateBuilder.map);
				bool wasDraft = false;
				if(CertificateData.IsDraft) {
					wasDraft = true;
				}
				Certificate.Save(CertificateBuilder.map, CertificateData, tmp, Schema.SchemaGUID);
				if(wasDraft) {
					CertificateData_OnStateChange(CertificateData, CertificateData.State);
				}
			}
		}

		/// <summary>
		/// Hides the banner and auto-saves before switching. An out-of-range index still triggers
		/// that save but shows nothing. ZoomCert(0) reapplies the current zoom, clamped, to the new
		/// page. The mouse-move handler is removed before it is added, so repeated visits never
		/// attach it twice.
		/// </summary>
		public void SetPage(int pageID) {
			UpdateNotificationBanner("", Visibility.Collapsed);
			if(EnabledAutoSave) {
				btnSave_Click(null, null);
			}

			if(CertificatePages != null && pageID >= 0 && pageID < CertificatePages.Count) {
				var selectedPage = CertificatePages[pageID];
				ActivePage = selectedPage;
				ZoomCert(0);
				CertScroller.Content = selectedPage;
				if(pageID >= 0 && pageID < Certificate.CertificateWindow.Count) {
					lbPageInfo.Content = Certificate.CertificateWindow[pageID].Title;
				}
				if(IsCertificateLocked) {
					selectedPage.PreviewMouseMove -= P_PreviewMouseMove;
					selectedPage.PreviewMouseMove += P_PreviewMouseMove;
				}
			}
		}

		private void P_PreviewMouseMove(object sender, MouseEventArgs e) {
		}

		private void CertScroller_SizeChanged(object sender, SizeChangedEventArgs e) {
		}


		/// <summary>
		/// Back and forward keep currentPage between 0 and the last page, so the ends of the page
		/// list are not passed.
		/// </summary>
		private void btnNavigateBack_Click(object sender, RoutedEventArgs e) {
			if(currentPage > 0) {
				currentPage--;
				SetPage(currentPage);
			}
		}

		private void btnNavigateForward_Click(object sender, RoutedEventArgs e) {
			if(currentPage < CertificatePages.Count - 1) {
				currentPage++;
				SetPage(currentPage);
			}
		}

		/// <summary>
		/// Runs every calculation defined for the certificate against its current values.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) {
			if(Certificate != null) {
				foreach(CalculationItem c in Certificate.Calculations) {
					c.Calculate(Certificate);
				}
			}
		}

		/// <summary>
		/// Adds the step and clamps the result. For example, 0.25 minus 0.1 gives 0.15, which is
		/// raised to 0.2. Steps of 0.1 in float arithmetic do not land exactly on tenths.
		/// </summary>
		private void ZoomCert(float amount) {
			Zoom += amount;

			if(Zoom < 0.2f) {
				Zoom = 0.2f;
			}
			if(Zoom > 5.0f) {
				Zoom = 5.0f;
			}

			if(ActivePage != null) {
				ActivePage.LayoutTransform = new System.Windows.Media.ScaleTransform(Zoom, Zoom, 0.5, 0.5);
			}
		}

		/// <summary>
		/// Used for fit-to-screen and restore, so it applies the value as given, without clamping.
		/// </summary>
		private void SetZoom(float zoom) {
			Zoom = zoom;
			if(ActivePage != null) {
				ActivePage.LayoutTransform = new System.Windows.Media.ScaleTransform(Zoom, Zoom, 0.5, 0.5);
			}
		}

		private void btnZoomOut_Click(object sender, RoutedEventArgs e) {
			ZoomCert(-0.1f);
			HasUserSetZoom = true;
		}

		private void btnZoomIn_Click(object sender, RoutedEventArgs e) {
			ZoomCert(+0.1f);
			HasUserSetZoom = true;
		}

		/// <summary>
		/// Builds a page picker below the page label. Pages without a title are listed as "Page n",
		/// counting from 1.
		/// </summary>
		private void lbPageInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			ContextMenu cm = new ContextMenu();


			int i = 1;
			foreach(GarroraWindow cw in Certificate.CertificateWindow) {
				MenuItem mi = new MenuItem();
				if(String.IsNullOrWhiteSpace(cw.Title)) {
					mi.Header = "Page " + i.ToString();
				} else {
					mi.Header = cw.Title;
				}
				mi.Tag = cw;
				mi.Click += MItem_Click;
				cm.Items.Add(mi);
				i++;
			}
			cm.PlacementTarget = lbPageInfo;
			cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			cm.IsOpen = true;
		}

		/// <summary>
		/// Also sets currentPage, so the back and forward buttons continue from the chosen page.
		/// </summary>
		private void MItem_Click(object sender, RoutedEventArgs e) {
			GarroraWindow cw = (sender as MenuItem).Tag as GarroraWindow;
			if(cw != null) {
				int pageID = Certificate.CertificateWindow.IndexOf(cw);
				// setup page
				currentPage = pageID;
				SetPage(pageID);
				return;
			}
		}

		private void btnApplyNumber_Click(object sender, RoutedEventArgs e) {
			ApplyNumber();
		}

		/// <summary>
		/// The host assigns the number, and the header is then refreshed to show it.
		/// </summary>
		private void ApplyNumber() {
			CertificateFuntions.ApplyNumber(Certificate, CertificateData, Schema);
			CertificateHeaderBinding?.RaisePropertyChanged("CertRef");
		}

		private void mnuNABlanks_Click(object sender, RoutedEventArgs e) {

		}

		/// <summary>
		/// Reuses the highest number for the schema if it is still unused. Otherwise it creates the
		/// next one, so a used maximum of 41 produces 42. With no numbers at all it starts at 1.
		/// Each number is bound to this record and marked used before it is returned.
		/// </summary>
		private TCertificateNumber GetNextCustomNumber(string schemaGUID, TCertificateData certData) {
			TCertificateNumber cn = TCertificateNumber.GetMaxCertNumberForType(schemaGUID);
			if(cn != null) {
				if(cn.Used) {
					TCertificateNumber cn2 = new TCertificateNumber() {
						Number = cn.Number + 1,
						Used = true,
						SchemaGUID = schemaGUID,
						Flavour = TContext.Current.ApplicationFlavour.Minor,
						CertDataID = certData.ID
					};
					cn2.Add();
					cn2.SetSomethingChanged();
					cn2.Update();
					return cn2;
				} else {
					cn.CertDataID = certData.ID;
					cn.Used = true;
					cn.Update();
					return cn;
				}
			} else {
				TCertificateNumber cn2 = new TCertificateNumber() {
					Number = 1,
					Used = true,
					SchemaGUID = schemaGUID,
					Flavour = TContext.Current.ApplicationFlavour.Minor,
					CertDataID = certData.ID
				};
				cn2.Add();
				cn2.SetSomethingChanged();
				cn2.Update();
				return cn2;
			}
		}

		/// <summary>
		/// Completion runs in this order: the privilege check, the confirmation, the numbering
		/// check that applies to the host's numbering mode, and then marking complete, saving and
		/// locking. Any failed step returns without changing the record.
		/// </summary>
		private void btnComplete_Click(object sender, RoutedEventArgs e) {

			if(TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Merlin) {
				return;
			}

			bool okToFinish = true;
			// When the host supplies CheckPriv, its answer decides. Otherwise the user's own
			// privilege is checked and a message is shown when it is missing.
			if(CertificateFuntions.CheckPriv != null) {
				if(!CertificateFuntions.CheckPriv(TConst.ePriv.CanCompleteCertificates)) {
					return;
				}
			} else {
				// this function is being called where check priv isn't being provided, so we check it here anyway
				if(!TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanCompleteCertificates)) {
					MessageBox.Show("You do not have the correct privilege to complete certificates, Please get your system admin to assign you the correct privilege", "Privilege", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
			}

			if(DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(this, "This will lock the cert so you will be unable to make changes. Are you sure you want to complete it?", "Complete Cert", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {

				// With no numbering-mode callback there is no number check, and completion goes
				// ahead.
				if(CertificateFuntions.GetNumberingMode != null) {
					if(CertificateFuntions.GetNumberingMode() == ApplicationCommon.eNumberMode.InApp) {
						// In InApp numbering mode a number is generated when none exists. It is
						// also generated when the existing number is invalid and the configuration
						// requires a number to complete.
						if(CertificateData.CertificateNumber == null || (CertificateData.CertificateNumber != null && !CertificateData.CertificateNumber.IsValid && Certificate.Configuration.MustHaveNumberToComplete)) {

							// Custom numbering takes the next number from GetNextCustomNumber, and
							// other configurations take the next sequential number from
							// TCertificateNumber. Failure to get a number stops completion with a
							// message.
							if(Certificate.Configuration.SupportsCustomNumbers) {
								var res = GetNextCustomNumber(CertificateData.SchemaGUID, CertificateData);
								if(res != null) {
									okToFinish = true;
									CertificateData.CertificateNumber_CACHED = false;
								} else {
									DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(this, "Failed to generate / assign a number, you must assign a certificate number before completing the certificate", "Certificate Number Required", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									return;
								}
							} else {
								var res = TCertificateNumber.AssignNextNumber(CertificateData.SchemaGUID, CertificateData);
								if(res != null) {
									okToFinish = true;
									CertificateData.CertificateNumber_CACHED = false;
								} else {
									DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(this, "Failed to assign a number, you must assign a certificate number before completing the certificate", "Certificate Number Required", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									return;
								}
							}
						} else {
							okToFinish = true;
						}
					} else {
						// have to assign a number if there isn't one
						if(!CertificateData.HasCertificateNumber()) {
							ApplyNumber();

							if(CertificateData.HasCertificateNumber()) {
								okToFinish = true;
								CertificateData.CertificateNumber_CACHED = false;
							} else {
								return;
							}
						} else {
							// validate the number against the server
							CertificateValidationRequest cvr = new CertificateValidationRequest();
							RestHelper rh = RestHelper.GetInstance(false);
							ProductInformation pi = ProductInformationHelper.GetProductInformation(CertificateFuntions.GetApplicationMode() == ApplicationCommon.eApplicationMode.Office);
							var clientDataHash = ServerCertificateNumber.GenerateClientHash(CertificateData);
							cvr.AccountNumber = pi.AccountNumber;
							cvr.CompanyName = pi.CompanyName;
							cvr.ProductCode = pi.ProductCode;
							cvr.CertificateNumber = CertificateData.ServerCertificateNumber;
							cvr.ServerId = CertificateData.ServerCertificateID;
							cvr.ClientDataHash = clientDataHash;
							cvr.ApplicationFlavour = TContext.Current.ApplicationFlavour.Minor;
							CertificateValidationResponse res = rh.ValidateServerCertificateNumber(cvr);
							if(res != null && res.State == CertificateValidationResponse.eState.IsValid) {
								okToFinish = true;
							} else {
								if(res != null && res.State == CertificateValidationResponse.eState.IsInvalid) {
									MessageBox.Show("Cannot complete the certificate. The certificate number cannot be validated", "Invalid Number", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								}
								TAudit.Write(TConst.eAuditLevel.Error, TConst.AuditType.General, string.Format("Could not validate certificate number {0}, reason : {1}", CertificateData.CertNo, res?.State));
								return;
							}
						}
					}
				}
			} else {
				return;
			}

			// Complete is set before SaveCertificate so that the flag is stored. The controls are
			// then locked, the menus rebuilt and the header refreshed, and finally the host
			// creates a reminder.
			if(okToFinish) {
				CertificateData.Complete = true;

				SaveCertificate();
				LockCertificatePostBuild(CertificateData.Complete);
				btnComplete.IsEnabled = false;

				UpdateNumberVisual();

				CertificateFuntions.CreateReminder(CertificateData);
			}
		}

		/// <summary>
		/// Both menus are rebuilt because the print-mode filter and the enabled states of the
		/// action items depend on Complete and on the lock state.
		/// </summary>
		private void LockCertificatePostBuild(bool locked) {

			btnComplete.IsEnabled = false;
			canViewEditButton();
			CertificateBuilder.UpdateControls(locked);

			// Reset print menu
			BuildPrintMenu();
			BuildActionMenu();
		}

		/// <summary>
		/// Marking the event handled stops the click from bubbling to parent handlers.
		/// </summary>
		private void ToggleButton_Click(object sender, RoutedEventArgs e) {
			ToggleLockMode();
			e.Handled = true;
		}

		/// <summary>
		/// Applies the same value to red, green and blue to make a grey. For example, 0.5 gives
		/// 127.5, which Convert.ToByte rounds to 128.
		/// </summary>
		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if(CertScroller != null) {
				bgColour = e.NewValue;
				var bc = new SolidColorBrush(System.Windows.Media.Color.FromRgb(Convert.ToByte(byte.MaxValue * bgColour), Convert.ToByte(byte.MaxValue * bgColour), Convert.ToByte(byte.MaxValue * bgColour)));
				CertScroller.Background = bc;
			}
		}

		/// <summary>
		/// Opens the configured purchase URL through the shell helper when one is set.
		/// </summary>
		private void btnBuyCert_Click(object sender, RoutedEventArgs e) {
			if(!String.IsNullOrWhiteSpace(Certificate.Configuration.PurchaseURL)) {
				Core.cUtils.ShellFile(Certificate.Configuration.PurchaseURL);
			}
		}
	}
}
