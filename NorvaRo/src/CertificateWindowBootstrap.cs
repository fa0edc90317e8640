/*
 * Prepares and drives certificate-editing helpers. A static call preloads a WinForms form before
 * WPF windows are used. TemplateManager overwrites a certificate's properties with a chosen
 * template in the following order: back up, load and upgrade the template, swap the values,
 * upgrade the schema, rebind the UI, then write audit and history records. SpellcheckManager links
 * a spellcheck window to the certificate window, and keeps the highlighted text box as state that
 * its focus and finish handlers share.
 */
using NorvaRo.BuildCertificate;
using NorvaRo.Controls;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.Controls.SystemWindows.Certificates;
using NorvaRo.Controls.SystemWindows.Spellcheck;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Processors;
using Garrora.Data;
using Garrora.Data.X;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WpfControls = System.Windows.Controls;
using ElectricalDesigner;

namespace NorvaRo
{
	public class CertificateWindowBootstrap
	{
		/// <summary>
		/// Load frmMain to ready the winforms environment for WPF.
		/// </summary>
		public static void BootstrapWinformsTextRendering()
		{
			TfrmMain.PreLoad();
		}


		/// <summary>
		/// All the work happens in the constructor, so creating the object is the whole operation.
		/// It goes ahead only when the picker returns true, a template is selected and the user
		/// answers Yes; No or Cancel leaves the certificate untouched.
		/// </summary>
		public class TemplateManager
		{
			public TemplateManager(Certificate Certificate, TCertificateData certData, CertificateRecovery recoveryObject, int schemaVersion,
				CertificateBaseWindow window)
			{
				var win = new SelectTemplateWindow(certData.ShortCode);
				if (win.ShowDialog() == true)
				{
					var temp = win.SelectedTemplate;
					if (temp != null && System.Windows.MessageBox.Show("Are you sure you want to apply this template?\r\n\r\nNOTE: It will OVERWRITE any work you have done on this certificate", "Apply Template", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						//backup the old certificate data
						string recoveryKey = recoveryObject.QuickWrite("_PreTemplate");

						// The template is read as an archived certificate record by its ID. Its
						// JSON becomes a property map, which is then upgraded against the current
						// certificate with new signature instances created.
						PropertyMap template = PropertyMap.DeserializePropertyMap(new Garrora.Data.TCertificateData(temp.ID, TBase.eReadOptions.Archived).CertificateJson);
						template.UpgradeProperyMap(Certificate, certData, CertificateProcess.SignatureInstances.CreateNewSignatureInstancesFromDbProperty);

						//replace the old properties with this template one that has been upgraded
						Certificate.Map.UnhookEvents();
						// Events are unhooked around the clear and refill, and HookEvents must run
						// after AddRange so the new properties are hooked. A single change
						// notification then covers the whole replacement.
						Certificate.Map.PropertiesValues.Clear();
						Certificate.Map.PropertiesValues.AddRange(template.PropertiesValues);
						Certificate.Map.HookEvents();
						Certificate.Map.RaiseCertificatePropertyChanged();

						//we now need to upgrade the certificate to the latest version of the schema to stop the user from having to redownload the entire template again!
						new CertificateUpgrade(Certificate.Map, Certificate, schemaVersion).UpgradeCertificateMap();

						//refresh any controls bindings for the certificate
						window.RefreshAllBindings();

						// The recovery key in the audit text points to the backup taken before the
						// overwrite.
						Garrora.Data.TAudit.Write(Garrora.TConst.AuditType.Update,
							$"User Applied Template to certificate {certData.ShortCode} with ID [{certData.ID}], template ID was [{temp.ID}] a backup was made here {recoveryKey}");

						string historyNoteText = $"User applied template \"{temp.TemplateName}\" to certificate and confirmed overwriting all previous work done.";

						TCertificateHistory.Write(certData.ID, historyNoteText, TCertificateHistory.eCertificateHistoryType.TemplateApplied);
					}
				}
			}
		}


		/// <summary>
		/// One SpellcheckWindow per manager. Start runs the check, the start event shows the
		/// window, each focus event moves the highlight and the visible page, and the finish event
		/// reports the result and closes.
		/// </summary>
		public class SpellcheckManager
		{
			public SpellcheckManager(Certificate cert, Builder builder, CertificateBaseWindow certWindow)
			{
				this.Cert = cert;
				this.Builder = builder;
				this.CertWindow = certWindow;

				Window = new SpellcheckWindow(cert, builder);
				Window.OnGetNextSpellCheckItem += Window_OnGetNextSpellCheckItem;
				Window.OnSpellcheckFinished += Window_OnSpellcheckFinished;
				Window.OnSpellcheckStart += Window_OnSpellcheckStart;
				Window.OnFocusTextbox += Window_OnFocusTextbox;
			}

			SpellcheckWindow Window;

			/// <summary>
			/// Outlined in red at thickness 2, and reset to grey at 1 when focus moves or the check
			/// ends.
			/// </summary>
			WpfControls.Control SelectedSpellcheckBox;

			private Certificate Cert { get; set; }

			private Builder Builder { get; set; }

			private NorvaRo.Controls.ApplicationWindows.CertificateBaseWindow CertWindow { get; set; }

			private void Window_OnFocusTextbox(WpfControls.TextBox tb, SpellcheckWindow.SpellCheckerItemContainer container)
			{
				if (SelectedSpellcheckBox != null)
				{
					SetControlBorder(1, Brushes.Gray, SelectedSpellcheckBox);
				}

				SelectedSpellcheckBox = tb;
				SetControlBorder(2, Brushes.Red, SelectedSpellcheckBox);
				// A text box outside every page canvas falls back to the first control the builder
				// finds for the same property name.
				var page = GetPageOfControl(tb);
				if (page == null)
				{
					var controls = this.Builder.FindControls(container.Property.PropertyName);

					if (controls.Count > 0)
					{
						var ctrl = controls[0] as WpfControls.Control;

						if (ctrl != null)
						{
							page = GetPageOfControl(ctrl);
						}
					}
				}

				if (page != null)
				{
					// The page's index in the builder's canvas list is the page number given to
					// the certificate window.
					var index = this.Builder.GetAsCanvas().IndexOf(page);
					this.CertWindow.SetPage(index);
				}

			}

			/// <summary>
			/// Returns the first canvas the control sits under, or null if there is none.
			/// </summary>
			private CertCanvas GetPageOfControl(WpfControls.Control c)
			{
				var canvases = this.Builder.GetAsCanvas();
				foreach (CertCanvas canvas in canvases)
				{
					if (c.IsDescendantOf(canvas))
					{
						return canvases[canvases.IndexOf(canvas)];
					}
				}
				return null;
			}
			private void SetControlBorder(double thickness, Brush brush, WpfControls.Control element)
			{
				element.BorderBrush = brush;
				element.BorderThickness = new Thickness(thickness);
			}

			public void FinishSpellCheck()
			{
				if (SelectedSpellcheckBox != null)
				{
					SetControlBorder(1, Brushes.Gray, SelectedSpellcheckBox);
				}

				Window.Close();
			}

			public void Start()
			{
				Window.Start();

			}

			private void Window_OnSpellcheckStart()
			{
				Window.Show();
			}

			/// <summary>
			/// The flag only chooses a warning or an information message. Both paths clear the
			/// highlight and close the window.
			/// </summary>
			private void Window_OnSpellcheckFinished(bool aborted)
			{
				if (aborted)
				{
					System.Windows.MessageBox.Show("The spellcheck has been cancelled", "Spellcheck", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else

				{
					MessageBox.Show("The spellcheck has finished checking the certificate.", "Spellcheck", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				FinishSpellCheck();
			}

			private void Window_OnGetNextSpellCheckItem()
			{

			}

		}
	}
}
