namespace WelviMex.Views.StaffArea {
	using Garrora.Data;
	using WelviMex.Models;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Input;

	/// <summary>
	/// Single engineer licencing row
	/// </summary>
	public class EngineerLicence:INotifyPropertyChanged {
		/*<summary>Wrapper model around contact entity</summary>*/
		public CStaffModel Contact { get; private set; }
		/*<summary>Whether the engineer is syncing</summary>*/
		private bool _sync;
		public bool Sync {
			get => this._sync;
			set {
				try {
					// The finally block restores the cursor even if Save throws.
					Mouse.OverrideCursor = Cursors.Wait;
					this._sync = value;
					// The change is raised before saving so the check box shows the new value.
					this.PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(this.Sync)));
					if(this.Contact != null) {
						this.Contact.IsFieldModeUser = this._sync;
						this.Contact.Save();
					}
					// The owner recounts licences after every toggle.
					this.Callback?.Invoke();
				} finally {
					Mouse.OverrideCursor = null;
				}
			}
		}
		/*<summary>Engineer's firstname lastname</summary>*/
		public string Fullname => this.Contact?.FullName;
		/*<summary>Callback to run when the licence is toggled</summary>*/
		private Action Callback { get; set; }
		/*<summary>Create engineer licenece</summary>*/
		/*<param name="contact">Contact</param>*/
		/*<param name="CallbackAction">Action when licence is toggled </param>*/
		public EngineerLicence(TContact contact,Action CallbackAction) {
			this.Contact = new CStaffModel(contact);
			this.Callback = CallbackAction;
			// Both flags are set on each contact's user before any Save from Sync can run.
			contact.User.DisableExcessLicenceRemoval = true;
			contact.User.AvoidDoingAdditionalProcessingInUpdateSpecific = true;
			// The backing field is set directly so that building the row neither saves nor runs
			// the callback.
			this._sync = this.Contact.IsFieldModeUser;
		}
		/*<summary>Property changed event listener</summary>*/
		public event PropertyChangedEventHandler PropertyChanged;
	}
	/// <summary>
	/// Model of which engineers take licences
	/// </summary>
	public class LicenceModel:INotifyPropertyChanged {
		/*<summary>Property changed event listener</summary>*/
		public event PropertyChangedEventHandler PropertyChanged;
		/*<summary>List of engineers</summary>*/
		public System.ComponentModel.BindingList<EngineerLicence> EngineerLicences { get; set; }
        /*<summary>Whether licence count is within allowance</summary>*/
        private bool _LicenceFixed;
        public bool LicenceFixed {
			get { return this._LicenceFixed; }
			set {
				this._LicenceFixed = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("LicenceFixed"));
			}
		}
		/*<summary>How many licences they've paid for</summary>*/
		private int AvaiblieLicence { get; set; }
        /*<summary> Message on licence count</summary>*/
        private string _LicenceMessage = string.Empty;
        public string LicenceMessage {
			get => this._LicenceMessage;
			set {
				this._LicenceMessage = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("LicenceMessage"));
			}
		}
		/*<summary>Create new licence model</summary>*/
		/*<param name="syncContacts">Syncing engineers</param>*/
		/*<param name="avaiblieLicences">How many licences are availible</param>*/
		public LicenceModel(List<TContact> syncContacts,int avaiblieLicences) {
			this.AvaiblieLicence = avaiblieLicences;
			this.EngineerLicences = new System.ComponentModel.BindingList<EngineerLicence>();
			var callback = new Action(this.OnSyncStatusChanged);
			foreach(var ct in syncContacts) {
				this.EngineerLicences.Add(new EngineerLicence(ct,callback));
			}
			// This sets the message for the starting selection. The metric is logged only if that
			// selection is already over the allowance.
			this.OnSyncStatusChanged();
			if(!this.LicenceFixed) Garrora.Metrics.Log("TABLET_LICENCE_EXCEEDED",Garrora.Metrics.eMetrics.Company,"");
		}
		/*<summary>Handle a licence being toggled</summary>*/
		private void OnSyncStatusChanged() {
			var toSync = 0;
			foreach(var ct in this.EngineerLicences) {
				if(ct.Sync) ++toSync;
			}
			// Using exactly the allowance counts as fixed. With 5 syncing and 4 licences, the
			// message reads "5 of 4 … remove 1".
			this.LicenceFixed = toSync <= this.AvaiblieLicence;
			if(this.LicenceFixed) this.LicenceMessage = "Licence setup complete, you can now sync";
			else this.LicenceMessage = $"{toSync} of {this.AvaiblieLicence} tablet licence in use, please remove {toSync - this.AvaiblieLicence} engineers from the sync";
		}
	}
}
