/*
 * Keeps per-user filter choices in the user store under SECTION, one key per property, with each
 * key spelled the same as its property name. Most properties are integers that read 0 when unset.
 * JobsShowAllFilter reads 2, ShowFilter is a bool that reads false, DiaryFilterSelectedValues
 * reads "defaultValues", and MobileDiaryFilterSelectedValues reads an empty string.
 * ShowRemote6FGasPrivs is the one member not backed by the store.
 */
namespace Garrora {
	public partial class Settings {

		public partial class CustomerRemote {
			/// <summary>
			/// Public, so other code can reach the same section. Changing the text leaves values
			/// already saved under the old section unread.
			/// </summary>
			public const string SECTION = "REMOTE2";

			/// <summary>
			/// Fixed at true, with no store read and no setter, so saving a value cannot switch it
			/// off.
			/// </summary>
			public static bool ShowRemote6FGasPrivs {
				get {
					return true;
				}
			}

			public static int CommunicationsFilterCallType {
				get {
					return Data.TUserSetting.Read(SECTION, "CommunicationsFilterCallType", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "CommunicationsFilterCallType", value);
				}
			}
			public static int CommunicationsFilterCompleted {
				get {
					return Data.TUserSetting.Read(SECTION, "CommunicationsFilterCompleted", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "CommunicationsFilterCompleted", value);
				}
			}

			/// <summary>
			/// Reads the literal "defaultValues" when unset, not an empty string, so a caller
			/// testing for emptiness will not detect the unset case.
			/// </summary>
			public static string DiaryFilterSelectedValues {
				get {
					return Data.TUserSetting.Read(SECTION, "DiaryFilterSelectedValues", "defaultValues");
				}

				set {
					Data.TUserSetting.Write(SECTION, "DiaryFilterSelectedValues", value);
				}
			}

			/// <summary>
			/// Reads empty when unset, unlike DiaryFilterSelectedValues, so the two diary filters
			/// need different unset tests.
			/// </summary>
			public static string MobileDiaryFilterSelectedValues {
				get {
					return Data.TUserSetting.Read(SECTION, "MobileDiaryFilterSelectedValues", "");
				}

				set {
					Data.TUserSetting.Write(SECTION, "MobileDiaryFilterSelectedValues", value);
				}
			}

			public static bool ShowFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "ShowFilter", false);
				}

				set {
					Data.TUserSetting.Write(SECTION, "ShowFilter", value);
				}
			}

			public static int ShowActiveOnHoldFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "ShowActiveOnHoldFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "ShowActiveOnHoldFilter", value);
				}
			}

			public static int SalesEnquiresActionListFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "SalesEnquiresActionListFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "SalesEnquiresActionListFilter", value);
				}
			}
			/// <summary>
			/// Each list's staff filter has its own key, so changing it here leaves the job,
			/// incident, order, invoice and planned-work staff filters as they were.
			/// </summary>
			public static int SalesEnquiresStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "SalesEnquiresStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "SalesEnquiresStaffFilter", value);
				}
			}

			/// <summary>
			/// Unset reads 2 rather than 0; it is the only integer filter in this class with a
			/// non-zero default.
			/// </summary>
			public static int JobsShowAllFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "JobsShowAllFilter", 2);
				}

				set {
					Data.TUserSetting.Write(SECTION, "JobsShowAllFilter", value);
				}
			}
			public static int JobsInvoicedFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "JobsInvoicedFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "JobsInvoicedFilter", value);
				}
			}

			public static int JobsStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "JobsStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "JobsStaffFilter", value);
				}
			}


			public static int ServiceIncidentsShowAllCompOut {
				get {
					return Data.TUserSetting.Read(SECTION, "ServiceIncidentsShowAllCompOut", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "ServiceIncidentsShowAllCompOut", value);
				}
			}
			public static int ServiceIncidentsStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "ServiceIncidentsStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "ServiceIncidentsStaffFilter", value);
				}
			}

			public static int PurchaseOrdersStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "PurchaseOrdersStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "PurchaseOrdersStaffFilter", value);
				}
			}

			public static int SalesOrdersStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "SalesOrdersStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "SalesOrdersStaffFilter", value);
				}
			}

			public static int InvoicesPaidFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "InvoicesPaidFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "InvoicesPaidFilter", value);
				}
			}

			public static int InvoicesStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "InvoicesStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "InvoicesStaffFilter", value);
				}
			}
						
			public static int PlannedWorkStaffFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "PlannedWorkStaffFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "PlannedWorkStaffFilter", value);
				}
			}

			public static int ContractsShowAllFilter {
				get {
					return Data.TUserSetting.Read(SECTION, "ContractsShowAllFilter", 0);
				}

				set {
					Data.TUserSetting.Write(SECTION, "ContractsShowAllFilter", value);
				}
			}
		}
	}
}
