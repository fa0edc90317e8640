/*
 * View models that bind WPF screens to Garrora data objects. CStaffModel wraps one TContact and
 * its user account: it listens to the contact's events to keep IsDirty and ResyncRequired current,
 * and turns field and office access on or off by setting privilege containers. AddressBookModel
 * loads every company as a CompanyModel, keeps the owner company in its own collection, and works
 * out which registration fields to show for the selected company. CompanyModel reads cheap list
 * data from an XCompany and loads the full TCompany on first use. Two static values on
 * AddressBookModel, the owner company ID and a conversion flag, are read once and shared by every
 * instance and by CompanyModel.IsOwner.
 */
using Garrora;
using Garrora.CertificateBuilder.Shared;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using WelviMex.DesktopObjects;
using DevExpress.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace WelviMex.Models
{
    /// <summary>
    /// Edit model for one staff contact. The constructor subscribes to three contact events, and
    /// Dispose removes them, so each instance must be disposed or deleted when it is no longer
    /// used.
    /// </summary>
    public class CStaffModel : IDisposable, INotifyPropertyChanged
	{
		private TContact _UnderlyingContact;
		/// <summary>
		/// Set true by any property change on the contact, or when the contact's state becomes
		/// Edit. Cleared by Save, Cancel and any other state change.
		/// </summary>
		private bool _IsDrity = false;
		/// <summary>
		/// Only stored while the contact is a field-mode user (see the ResyncRequired setter).
		/// </summary>
		private bool _ResyncRequired = false;

		/// <summary>
		/// Raised at the end of Cancel, after the contact has been reloaded, so listeners see the
		/// restored values.
		/// </summary>
		public delegate void OnCancelHandler(CStaffModel model);
		public event OnCancelHandler OnCancel;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public TContact Contact
		{
			get
			{
				return _UnderlyingContact;
			}
		}
		public bool IsDirty
		{
			get
			{
				return _IsDrity;
			}
			set
			{
				_IsDrity = value;
				RaisePropertyChanged("IsDirty");
			}
		}
		public bool ResyncRequired
		{
			get
			{
				return _ResyncRequired;
			}

			// IsDirty always takes the new value, but the flag is only stored and announced for
			// field-mode users. Setting false therefore always clears IsDirty, and setting true on
			// an office-only user marks the model dirty without asking for a resync.
			set
			{
				if (IsFieldModeUser)
				{
					_ResyncRequired = value;
					RaisePropertyChanged("ResyncRequired");
				}
				IsDirty = value;
			}
		}

		public int ID
		{
			get
			{
				return _UnderlyingContact.ID;
			}
		}

		public string Salutation
		{
			get
			{
				return _UnderlyingContact.Salutation;
			}
			set
			{
				_UnderlyingContact.Salutation = value;
			}
		}
		public string FirstName
		{
			get
			{
				return _UnderlyingContact.FirstName;
			}
			set
			{
				_UnderlyingContact.FirstName = value;
			}
		}
		public string Surname
		{
			get
			{
				return _UnderlyingContact.Surname;
			}
			set
			{
				_UnderlyingContact.Surname = value;
			}
		}
		public string Position
		{
			get
			{
				return _UnderlyingContact.Position;
			}
			set
			{
				_UnderlyingContact.Position = value;
			}
		}
		public DateTime? StartDate
		{
			get
			{
				return _UnderlyingContact.StartDate;
			}
			set
			{
				_UnderlyingContact.StartDate = value;
			}
		}
		public bool NoLongerEmployed
		{
			get
			{
				return _UnderlyingContact.NoLongerEmployed;
			}
			set
			{
				_UnderlyingContact.NoLongerEmployed = value;
			}
		}
		public bool Engineer
		{
			get
			{
				return _UnderlyingContact.Engineer;
			}
			set
			{
				_UnderlyingContact.Engineer = value;
			}
		}
		public DateTime? EndDate
		{
			get
			{
				return _UnderlyingContact.EndDate;
			}
			set
			{
				_UnderlyingContact.EndDate = value;
			}
		}

		/// <summary>
		/// Reads 0 when the contact has no user. Setting it without a user does nothing.
		/// </summary>
		public int GroupID
		{
			get
			{
				return _UnderlyingContact.User != null ? _UnderlyingContact.User.GroupID : 0;
			}
			set
			{
				if (_UnderlyingContact.User != null)
				{
					_UnderlyingContact.User.GroupID = value;
				}
			}
		}
		public string GasSafeRegNo
		{
			get
			{
				return _UnderlyingContact.GasSafeRegistration;
			}
			set
			{
				_UnderlyingContact.GasSafeRegistration = value;
			}
		}
		public string OftecRegNo
		{
			get
			{
				return _UnderlyingContact.OftecRegistration;
			}
			set
			{
				_UnderlyingContact.OftecRegistration = value;
			}
		}

		public CStaffModel(TContact underlyingContact)
		{
			_UnderlyingContact = underlyingContact;
			_UnderlyingContact.OnObjectPropertyChanged += new TBase.PropertyChangedHandler(_UnderlyingContact_OnObjectPropertyChanged);
			_UnderlyingContact.OnLockError += new TBase.LockErrorHandler(_UnderlyingContact_OnLockError);
			_UnderlyingContact.OnStateChange += new TBase.StateChangeHandler(_UnderlyingContact_OnStateChange);
		}

		private List<TGroup> _groups = null;
		/// <summary>
		/// Loaded on first read and cached for each instance, with a placeholder at index 0 whose
		/// ID of -1 stands for "no group chosen".
		/// </summary>
		public List<TGroup> Groups
		{
			get
			{
				if (_groups == null)
				{
					_groups = TGroup.GetList();
					_groups.Insert(0, new TGroup() { ID = -1, Name = "<select group>"   });
				}

				return _groups;
			}
		}

		/// <summary>
		/// Privileges that ApplyDefaultPrivs grants to a newly added office user.
		/// </summary>
		internal static List<TConst.ePriv> OFFICE_DEFAULT_PRIVS = new List<TConst.ePriv>
		{
			TConst.ePriv.SchSiteActivityQualitySpy,
			TConst.ePriv.OptLicCommernceBTN,
			TConst.ePriv.LicPreMoTech,
			TConst.ePriv.LicPreCSAFTest,
			TConst.ePriv.LicPreCallOut,
			TConst.ePriv.LicPreSchedule,
			TConst.ePriv.SchSiteActivityQSExclusive,
			TConst.ePriv.SchSiteStartEnd,
			TConst.ePriv.LicPreSchedule_Individual_InstallOption,
			TConst.ePriv.LicPreSchedule_Individual_QTOption,
			TConst.ePriv.LicPreSchedule_Individual_SWOption,
			TConst.ePriv.SchServiceHistory,
			TConst.ePriv.LocPreAdd,
			TConst.ePriv.SchCertGen,
			TConst.ePriv.OptLicNewsLetter,
			TConst.ePriv.LicPreChangeRegistration,
			TConst.ePriv.LicPreSendCert,
			TConst.ePriv.OptLicCalloutBTN,
			TConst.ePriv.SideMenuEngineerMode
		};

		internal static List<TConst.ePriv> FIELD_DEFAULT_PRIVS = new List<TConst.ePriv>
		{
			TConst.ePriv.SchSiteActivityQualitySpy,
			TConst.ePriv.OptLicCommernceBTN,
			TConst.ePriv.LicPreMoTech,
			TConst.ePriv.SchSiteActivityQSExclusive
		};

		/// <summary>
		/// Only the OfficeUser type does anything; other types return without change. The contact
		/// must already have a user, because ClearCache is called on it directly after the loop.
		/// </summary>
		public void ApplyDefaultPrivs(CStaffListModel.eContactAddType type)
		{
			if (type == CStaffListModel.eContactAddType.OfficeUser)
			{
				foreach (var priv in OFFICE_DEFAULT_PRIVS)
				{
					ApplyPriv(_UnderlyingContact.User, priv);
				}
				_UnderlyingContact.User.ClearCache();
			}
		}

		/// <summary>
		/// If the user already holds a container for the privilege, Grant is set in memory and a
		/// change is raised with the container as sender, so bindings on that container refresh. If
		/// not, and the user does not have the privilege, a TUserPriv row is added and updated
		/// right away, without waiting for Save. A null user is ignored.
		/// </summary>
		private void ApplyPriv(TUser user, TConst.ePriv priv)
		{
			if (user != null)
			{
				var container = user.PrivContainers.Find(o => o.Privilege.Enum == priv);
				if (container != null)
				{
					container.Grant = true;
					PropertyChanged?.Invoke(container, new System.ComponentModel.PropertyChangedEventArgs("Grant"));
				}
				else
				{
					if (!user.HasPrivilege(priv))
					{
						TBase grantPriv = new TUserPriv(user.ID, priv.ToString(), false);
						grantPriv.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
						grantPriv.Add(false);
						grantPriv.Update();
					}
				}
			}
		}

		void _UnderlyingContact_OnStateChange(object sender, Garrora.eState state)
		{
			// Any state other than Edit clears the dirty flag, so it follows the contact's own
			// edit state.
			IsDirty = state == Garrora.eState.Edit;
		}

		public void RaisePropertyChanged(string propertyname)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
		}

		/// <summary>
		/// IsQSMode is computed from two grants and has no setter, so code that changes those
		/// grants calls this to refresh bindings.
		/// </summary>
		internal void RefreshQSMode()
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsQSMode"));
		}

		void _UnderlyingContact_OnLockError(TBase sender, TLockErrorArgs e)
		{
			Utils.LockMessage(sender, e, true);
		}

		/// <summary>
		/// Each contact change is passed on under the same property name. Password, first name and
		/// surname changes also ask for a resync, which is only kept for field-mode users.
		/// </summary>
		void _UnderlyingContact_OnObjectPropertyChanged(object sender, TPropertyDescriptor property)
		{
			IsDirty = true;
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property.PropertyName));
			if (property.PropertyName == "Password")
			{
				ResyncRequired = true;
			}
			if ((property.PropertyName == "FirstName") || (property.PropertyName == "Surname"))
			{
				ResyncRequired = true;
			}
		}

		/// <summary>
		/// Makes sure the contact has a user, so User and its privilege containers can be used
		/// before field or office access is granted.
		/// </summary>
		private void ValidateUserAccount()
		{
			if (_UnderlyingContact.HasUser == false)
			{
				_UnderlyingContact.HasUser = true;
			}
		}

		/// <summary>
		/// True only when both the quality spy and the exclusive privileges are granted. For
		/// example, quality spy granted but exclusive not gives false. Both containers must exist
		/// whenever the contact has a user.
		/// </summary>
		public bool IsQSMode
		{
			get
			{
				if (_UnderlyingContact.HasUser)
				{
					var QSModePriv = _UnderlyingContact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.SchSiteActivityQualitySpy);
					if (QSModePriv.Grant)
					{
						var QSExclusivePriv = _UnderlyingContact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.SchSiteActivityQSExclusive);
						// QSModePriv.Grant is already true here, so the result is the exclusive
						// grant.
						return QSModePriv.Grant && QSExclusivePriv.Grant;
					}
					return false;
				}
				return false;
			}
		}

		/// <summary>
		/// Reading assumes a CertCanUseTablet container exists whenever the contact has a user.
		/// </summary>
		public bool IsFieldModeUser
		{
			get
			{
				if (_UnderlyingContact.HasUser)
				{
				   return _UnderlyingContact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.CertCanUseTablet).Grant;
				}
				return false;
			}
			// A user account is created only when the value is true, so setting false needs a user
			// that already exists. The Engineer flag and the device login follow the value.
			// ResyncRequired is set after Grant, so it reads the new field-mode state: turning on
			// stores a resync, while turning off leaves the old resync flag and only marks the
			// model dirty.
			set
			{
				if (value)
				{
					ValidateUserAccount();
				}

				var privContainer = _UnderlyingContact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.CertCanUseTablet);

				// Make sure the sign-in password is set
				_UnderlyingContact.User.SetLogin(TUser.eUserDeviceLoginType.ELLATRA, value);
				
				_UnderlyingContact.Engineer = value;
				privContainer.Grant = value;
				ResyncRequired = true;
				RaisePropertyChanged("IsFieldModeUser");
			}
		}

		public bool IsOfficeModeUser
		{
			get
			{
				if (_UnderlyingContact.HasUser)
				{
					return _UnderlyingContact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.CertCanUseOffice).Grant;
				}
				return false;
			}
			// Creates the user when the value is true, then sets the office grant. The change is
			// raised both for this model and for the container, as ApplyPriv does. No resync is
			// requested.
			set
			{
				if (value)
				{
					ValidateUserAccount();
				}

				var privContainer = _UnderlyingContact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.CertCanUseOffice);
				privContainer.Grant = value;
				RaisePropertyChanged("IsOfficeModeUser");
				PropertyChanged?.Invoke(privContainer, new System.ComponentModel.PropertyChangedEventArgs("Grant"));
			}
		}

		public string FullName
		{
			get
			{
				return _UnderlyingContact.FullName;
			}
		}

		/// <summary>
		/// A new delegate with the same target and method is equal to the subscribed one, so each
		/// -= removes the handler added in the constructor. After this, contact changes no longer
		/// update IsDirty.
		/// </summary>
		public void Dispose()
		{
			_UnderlyingContact.OnObjectPropertyChanged -= new TBase.PropertyChangedHandler(_UnderlyingContact_OnObjectPropertyChanged);
			_UnderlyingContact.OnLockError -= new TBase.LockErrorHandler(_UnderlyingContact_OnLockError);
			_UnderlyingContact.OnStateChange -= new TBase.StateChangeHandler(_UnderlyingContact_OnStateChange);
		}

		/// <summary>
		/// The contact is deleted first. Its access grants are then cleared through the setters,
		/// which also clear the Engineer flag and the device login for field users. Last, Dispose
		/// unsubscribes, so this model must not be used afterwards.
		/// </summary>
		internal void Delete()
		{
			_UnderlyingContact.Delete();

			// Removes the privileges
			if (IsFieldModeUser)
			{
				IsFieldModeUser = false;
			}

			// Removes the privileges
			if (IsOfficeModeUser)
			{
				IsOfficeModeUser = false;
			}

			// Stop watching the object
			Dispose();
		}

		/// <summary>
		/// Throws away pending edits and reloads the contact from the store. The flags are cleared
		/// after Reload, so any change events raised while reloading do not leave the model dirty.
		/// OnCancel comes last so that listeners see clean values.
		/// </summary>
		internal void Cancel()
		{
			_UnderlyingContact.Cancel();
			_UnderlyingContact.Reload();
			ResyncRequired = false;
			IsDirty = false;

			OnCancel?.Invoke(this);
		}

		/// <summary>
		/// Does nothing when there is no user, and IsDirty then stays set. Both objects are marked
		/// changed so that Update writes them. ResyncRequired is not cleared here.
		/// </summary>
		internal void Save()
		{
            if (_UnderlyingContact != null && _UnderlyingContact.User != null)
            {
                _UnderlyingContact.SetSomethingChanged();
				_UnderlyingContact.User.SetSomethingChanged();
				_UnderlyingContact.Update();
				IsDirty = false;
			}
		}
	}

	/// <summary>
	/// Backs the address book screen: the company list, the search options, the selection, and
	/// visibility rules that depend on the selected company.
	/// </summary>
	public class AddressBookModel : INotifyPropertyChanged
	{
		public ObservableCollection<CompanyModel> Customers
		{
			get { return _Customers; }
		}
		private ObservableCollection<CompanyModel> _Customers = new ObservableCollection<CompanyModel>();
		/// <summary>
		/// Holds zero or one item, the customer whose ID matches ownerCompanyID. ReloadCompanies
		/// fills it.
		/// </summary>
		public ObservableCollection<CompanyModel> OwnerCompany { get; set; } = new ObservableCollection<CompanyModel>();

		// Search Options
		private ObservableCollection<SearchByWrapper> searchByWrappers;
		public ObservableCollection<SearchByWrapper> SearchByWrappers
		{
			get
			{
				return searchByWrappers;
			}
			set
			{
				searchByWrappers = value;
			}
		}

		private SearchByWrapper selectedSearchByWrapper;
		public SearchByWrapper SelectedSearchByWrapper
		{
			get
			{
				return selectedSearchByWrapper;
			}
			set
			{
				selectedSearchByWrapper = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Both values are read once, when the type is first used, and shared by all instances.
		/// Later changes in the store are not seen.
		/// </summary>
		internal static int ownerCompanyID = TOwnerCompany.GetID();
		internal static bool EnrollmentToRegConversionRun = Garrora.Settings.Certification.ELLATRA.EnrollmentToRegConversionRun;

		private CompanyModel _SelectedCompany;
		public CompanyModel SelectedCompany
		{
			get
			{
				return _SelectedCompany;
			}
			// The three visibility properties and ClassificationLinks are computed from the
			// selection, so each gets its own change notice.
			set
			{
				_SelectedCompany = value;
				OnPropertyChanged();
				OnPropertyChanged("ELLATRANumberVisiablity");
				OnPropertyChanged("ELLATRARegistrationFieldsVisiablity");
				OnPropertyChanged("ELLATRABranchFieldsVisiablity");
				OnPropertyChanged("ClassificationLinks");
			}
		}

		private GarroraObservableCollection<XCertificateData> _CertificateList;
		public GarroraObservableCollection<XCertificateData> CertificateList
		{
			get
			{
				return _CertificateList;
			}
			set
			{
				_CertificateList = value;
				OnPropertyChanged();
			}
		}

		private string _CompanyNameSearchText;
		public string CompanyNameSearchText
		{
			get
			{
				return _CompanyNameSearchText;
			}
			set
			{
				_CompanyNameSearchText = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Collapsed whenever the conversion has run. Otherwise it is visible with no selection,
		/// collapsed for the owner, and visible only for subcontractor, designer or installer
		/// customers. Reading the customer type loads CompanyT.
		/// </summary>
		public Visibility ELLATRANumberVisiablity
		{
			get 
			{
				if (EnrollmentToRegConversionRun) return Visibility.Collapsed;

				Visibility visibility = Visibility.Visible;
				if (SelectedCompany != null)
				{
					if (SelectedCompany.ID == ownerCompanyID)
					{
						visibility = Visibility.Collapsed;
					}
					else
					{
						if (SelectedCompany.CompanyT.CustomerType_SubContractor ||
						SelectedCompany.CompanyT.CustomerType_Designer ||
						SelectedCompany.CompanyT.CustomerType_Installer)
						{
							visibility = Visibility.Visible;
						}
						else
						{
							visibility = Visibility.Collapsed;
						}
					}					
				}
				return visibility;
			}
		}

		/// <summary>
		/// Shown with no selection and always for the owner. For other companies it is collapsed
		/// until the conversion has run, and after that it is shown only for the three customer
		/// types, roughly the reverse of ELLATRANumberVisiablity.
		/// </summary>
		public Visibility ELLATRARegistrationFieldsVisiablity
		{
			get
			{
				Visibility visibility = Visibility.Visible;
				if (SelectedCompany != null)
				{
					if (SelectedCompany.ID == ownerCompanyID)
					{
						visibility = Visibility.Visible;
					}
					else if(EnrollmentToRegConversionRun)
					{
						if (SelectedCompany.CompanyT.CustomerType_SubContractor ||
							SelectedCompany.CompanyT.CustomerType_Designer ||
							SelectedCompany.CompanyT.CustomerType_Installer)
						{
							visibility = Visibility.Visible;
						}
						else
						{
							visibility = Visibility.Collapsed;
						}
					}
					else
					{
						return Visibility.Collapsed;
					}
				}
				return visibility;
			}
		}

		/// <summary>
		/// Unlike the two rules above, this ignores the conversion flag: the owner and the three
		/// customer types see the branch fields, and other companies do not.
		/// </summary>
		public Visibility ELLATRABranchFieldsVisiablity
		{
			get
			{
				Visibility visibility = Visibility.Visible;
				if (SelectedCompany != null)
				{
					if (SelectedCompany.ID == ownerCompanyID)
					{
						visibility = Visibility.Visible;
					}
					else { 
						if (SelectedCompany.CompanyT.CustomerType_SubContractor ||
							SelectedCompany.CompanyT.CustomerType_Designer ||
							SelectedCompany.CompanyT.CustomerType_Installer)
					{
						visibility = Visibility.Visible;
					}
                    else
                    {
						visibility = Visibility.Collapsed;
					}
					}
				}
				return visibility;
			}
		}

		/// <summary>
		/// Builds a new collection on each read, so every ClassificationLinks notice gives bindings
		/// a fresh instance.
		/// </summary>
		public GarroraObservableCollection<TClassificationLink> ClassificationLinks
		{
			get
			{
				return new GarroraObservableCollection<TClassificationLink>(SelectedCompany?.CompanyT?.ClassificationContainer.ClassificationsIncludingDefaults);
			}
		}

		/// <summary>
		/// Only the address text and display name are fetched for each company. The list is sorted
		/// by DisplayName with culture-aware string comparison before it is wrapped.
		/// </summary>
		public void ReloadCompanies()
        {
			_Customers.Clear();
			var xCompany = new XCompany();
			var inList = xCompany.GetList<XCompany>(new List<string>
			{
				XBase.GetPropertyName(() => xCompany.MainAddressText),
				XBase.GetPropertyName(() => xCompany.DisplayName)
			});

			inList.Sort(delegate(XCompany a, XCompany b)
			{
				return a.DisplayName.CompareTo(b.DisplayName);
			});

			foreach (XCompany company in inList)
			{
				_Customers.Add(new Models.CompanyModel(company));
			}

			OwnerCompany.Clear();
			// FindIndex returns -1 when the owner is not in the list, which leaves OwnerCompany
			// empty.
			var index = Customers.FindIndex(o => o.ID == AddressBookModel.ownerCompanyID);
			if (index >= 0 && index < Customers.Count)
			{
				var myCompany = _Customers[index];
				if (myCompany != null)
				{
					OwnerCompany.Add(myCompany);
				}
			}
		}

		/// <summary>
		/// Needs Application.Current. A missing icon resource gives a null geometry rather than an
		/// error. The first option, company name, is the default.
		/// </summary>
		public AddressBookModel()
        {
			SearchByWrappers = new ObservableCollection<SearchByWrapper> 
			{ 
				new SearchByWrapper("Company Name", (PathGeometry)Application.Current.TryFindResource("CompanyNameSearch")), 
				new SearchByWrapper("Account Code", (PathGeometry)Application.Current.TryFindResource("AccountCodeSearch")) 
			};

			SelectedSearchByWrapper = SearchByWrappers[0];
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A null name, as CompanyModel.Reload uses, tells bindings that every property changed.
		/// </summary>
		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

	/// <summary>
	/// Wraps either an XCompany row from the list or a full TCompany. Name and code properties
	/// always go through CompanyT, which is loaded from the XCompany ID on first access.
	/// </summary>
	public class CompanyModel : INotifyPropertyChanged
	{
		private XCompany _xCompany;

		public XCompany CompanyX
		{
			get { return _xCompany; }
			private set { _xCompany = value; }
		}

		private TCompany _tCompany;

		/// <summary>
		/// Loaded with archived read options from CompanyX.ID, so a model built with the
		/// parameterless constructor and no company set cannot load it. The handler is removed
		/// before it is added, so there is only ever one subscription.
		/// </summary>
		public TCompany CompanyT
		{
			get
			{
				if (_tCompany == null)
				{
					if (_tCompany == null)
					{
						_tCompany = new TCompany(CompanyX.ID, TBase.eReadOptions.Archived);
						_tCompany.PropertyChanged -= _tCompany_PropertyChanged;
						_tCompany.PropertyChanged += _tCompany_PropertyChanged;
					}
				}
				return _tCompany;
			}
			private set { _tCompany = value; }
		}

		/// <summary>
		/// Set when any name part changes on the TCompany. Nothing in this class resets it.
		/// </summary>
		public bool HasCompanyNameChanged { get; set; }

		void _tCompany_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FirstName"
				|| e.PropertyName == "Surname"
				|| e.PropertyName == "Salutation"
				|| e.PropertyName == "CompanyName")
			{
                HasCompanyNameChanged = true;
            }
        }

		public bool IsOwner
		{
			get{ return this.ID == AddressBookModel.ownerCompanyID; }
		}

		public int ID
		{
			// Prefers CompanyX, so list rows do not force a load of the full TCompany.
			get { if (CompanyX != null) { return CompanyX.ID; } else if (CompanyT != null) { return CompanyT.ID; } return -1; }
		}

		public string DisplayName
		{
			get { if (CompanyX != null) { return CompanyX.DisplayName; } else { return CompanyT?.DisplayName ?? string.Empty; } }
		}

		public string CompanyName
		{
			get { return CompanyT?.CompanyName; }
			// Writes only when the value differs, but always raises DisplayName, because the name
			// parts make up the display name. The same pattern is used for the other name fields.
			set 
			{
				if (CompanyT != null)
				{
					if (CompanyT?.CompanyName != value)
					{
						CompanyT.CompanyName = value;
					}
				}
				OnPropertyChanged("DisplayName");
			}
		}

		public string CustomerAccountCode
		{
			get { return CompanyT?.CustomerAccountCode; }
			// Raises its own name rather than DisplayName, since the account code is not part of
			// the display name.
			set
			{
				if (CompanyT != null)
				{
					if (CompanyT?.CustomerAccountCode != value)
					{
						CompanyT.CustomerAccountCode = value;
					}
				}
				OnPropertyChanged("CustomerAccountCode");
			}
		}

		public string Salutation
		{
			get { return CompanyT?.Salutation; }
			set
			{
				if (CompanyT != null)
				{
					if (CompanyT?.Salutation != value)
					{
						CompanyT.Salutation = value;
					}
				}
				OnPropertyChanged("DisplayName");
			}
		}

		public string FirstName
		{
			get { return CompanyT?.FirstName; }
			set 
			{
				if (CompanyT != null)
				{
					if (CompanyT?.FirstName != value)
					{
						CompanyT.FirstName = value;
					}

				}
				OnPropertyChanged("DisplayName");
			}
		}

		public string Surname
		{
			get { return CompanyT?.Surname; }
			set
			{
				if (CompanyT != null)
				{
					if (CompanyT?.Surname != value)
					{
						CompanyT.Surname = value;
					}
				}
				OnPropertyChanged("DisplayName");
			}
		}

		/// <summary>
		/// Reloads the full company, loading it first if needed, and then refreshes every binding
		/// with a null property name.
		/// </summary>
		public void Reload()
        {
			CompanyT.Reload();
			OnPropertyChanged(null);
		}

		public CompanyModel() { }

		public CompanyModel(TCompany tCompany)
        {           
            SetCompany(tCompany);           
        }

		public CompanyModel(XCompany xCompany)
        {
            this.CompanyX = xCompany;
        }

		/// <summary>
		/// UseINotifyPropertyChanged is turned on so that the TCompany raises the PropertyChanged
		/// events that track name changes.
		/// </summary>
		private void SetCompany(TCompany tCompany)
        {
            this.CompanyT = tCompany;

			CompanyT.UseINotifyPropertyChanged = true;
			_tCompany.PropertyChanged -= _tCompany_PropertyChanged;
			_tCompany.PropertyChanged += _tCompany_PropertyChanged;
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Lets controls with no item template show the company's display name.
		/// </summary>
		public override string ToString()
		{
			return DisplayName;
		}
	}

	/// <summary>
	/// Light wrapper over a staff contact for lists. It has no event subscriptions or dirty
	/// tracking. Setters write and notify only when the value differs, and also refresh FullName.
	/// </summary>
	public class StaffModel : INotifyPropertyChanged
	{
		private TContact _StaffContact;
		public TContact StaffContact
		{
			get
			{
				return _StaffContact;
			}
			set
			{
				_StaffContact = value;
				OnPropertyChanged();
			}
		}

		public StaffModel(TContact contact)
        {
			StaffContact = contact;
        }

		public int ID
		{
			// Returns -1 when no contact is set.
			get { if (StaffContact != null) { return StaffContact.ID; } else { return -1; } }
		}

		public string FullName
		{
			get { return StaffContact?.FullName; }
		}

		public string Salutation
		{
			get { return StaffContact?.Salutation; }
			set 
			{
				if (StaffContact != null)
				{
					if (StaffContact.Salutation != value)
					{
						StaffContact.Salutation = value;
						OnPropertyChanged();
						OnPropertyChanged("FullName");
					}
				}
			}
		}

		public string FirstName
		{
			get { return StaffContact?.FirstName; }
			set
			{
				if (StaffContact != null)
				{
					if (StaffContact?.FirstName != value)
					{
						StaffContact.FirstName = value;
						OnPropertyChanged();
						OnPropertyChanged("FullName");
					}
				}
			}
		}

		public string Surname
		{
			get { return StaffContact?.Surname; }
			set
			{
				if (StaffContact != null)
				{
					if (StaffContact.Surname != value)
					{
						StaffContact.Surname = value;
						OnPropertyChanged();
						OnPropertyChanged("FullName");
					}
				}
			}
		}

		/// <summary>
		/// Gives one model per owner company contact, in the order the contacts are listed.
		/// </summary>
		public static List<StaffModel> GetList(TOwnerCompany OwnerCompany)
        {
			var staffModels = new List<StaffModel>();
			foreach (var item in OwnerCompany.Contacts)
            {
				var staffModel = new StaffModel(item);
				staffModels.Add(staffModel);
			}
			return staffModels;
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
