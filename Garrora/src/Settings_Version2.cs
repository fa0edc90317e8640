/*
 * Exposes application settings as static properties, grouped into nested classes: scheduler
 * appointment colours, default nominal codes, print options, default working hours and time sheet
 * analysis options. Each getter reads from TGlobalSetting or TUserSetting by a section and key
 * pair and passes a hard-coded fallback. Each setter writes back under the same pair, so the two
 * strings in a getter and in its setter must stay identical or written values will not be read
 * back. Nothing is cached in these classes, so every property access goes to the store. Every
 * global write passes DONTLock and true, while user writes pass only section, key and value.
 */
using System;
using System.Drawing;

using Garrora.Data;
namespace Garrora
{
	/// <summary>
	/// This class is an updated version of the class Settings (which used to be in ClassesSettings.cs).
	/// The members from the original can be migrated into this new class (breaking them into sub classes to avoid
	/// a single ginormous class
	/// </summary>
	public partial class Settings
	{
		#region Scheduler
		/// <summary>
		/// Encapsulates the colour settings of the appointments in various schedulers within the system
		/// </summary>
		public partial class Scheduler
		{
			/// <summary>
			/// All colour properties live under section "SCHEDULER_COLOR" and each has its own key.
			/// They share one pattern: the getter gives Read the fallback as an ARGB int from
			/// ToArgb and turns the stored int back into a Color through ColorFromInt. The setter
			/// converts with IntFromColour before Write. An opaque colour always becomes a negative
			/// int because alpha 255 sets the top bit. For example, Color.FromArgb(250, 190,
			/// 0).ToArgb() is 0xFFFABE00, which is -344576 as an int.
			/// </summary>
			public static Color ProjectColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "PROJECT_COLOUR", Color.DodgerBlue.ToArgb());
					// The Color returned is whatever ColorFromInt builds from the int. It is not
					// the named Color passed as the fallback, so callers should compare colours by
					// their ARGB value rather than by name.
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "PROJECT_COLOUR", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The SkyBlue fallback is shared with TechIncidentColour, so both return the same
			/// colour until one of them is written.
			/// </summary>
			public static Color DiaryItemColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "DIARY_ITEM", Color.SkyBlue.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "DIARY_ITEM", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The Red fallback is shared with AbsentUnAuthColour, CallBackColour and
			/// TechIncidentColourOverdue, so all four return the same colour until one is written.
			/// </summary>
			public static Color DiaryItemHighImportanceColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "DIARY_ITEM_HIGH",Color.Red.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "DIARY_ITEM_HIGH", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The LightGreen fallback is shared with TechIncidentColourComplete.
			/// </summary>
			public static Color BankHolidayColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "BANK_HOLIDAY",Color.LightGreen.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "BANK_HOLIDAY", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color SpecialDayColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "SPECIAL_DAY", Color.LightBlue.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "SPECIAL_DAY", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The three vacation colours use separate keys (VACATION_AM, VACATION_PM,
			/// VACATION_ALL), so changing one leaves the other two as they were.
			/// </summary>
			public static Color VacationAMColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "VACATION_AM", Color.Teal.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "VACATION_AM", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color VacationPMColour
			{
				get
				{
					// The Green fallback is the same as JobCompleteInvoicedColour's.
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "VACATION_PM", Color.Green.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "VACATION_PM", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color VacationAllDayColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "VACATION_ALL", Color.Blue.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "VACATION_ALL", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color AbsentAuthColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "ABSENT_AUTH", Color.SaddleBrown.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "ABSENT_AUTH", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// Defaults to Red like DiaryItemHighImportanceColour, even though its key,
			/// ABSENT_UNAUTH, is unrelated.
			/// </summary>
			public static Color AbsentUnAuthColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "ABSENT_UNAUTH", Color.Red.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "ABSENT_UNAUTH", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color JobEngineerColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "JOB_ENGINEER", Color.LightSalmon.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "JOB_ENGINEER", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// JobColour falls back to LightGray, which is the same as FurloughColour. The
			/// completed-job variant below falls back to Black, which is the same as
			/// CallBackCompleteColour.
			/// </summary>
			public static Color JobColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "JOB", Color.LightGray.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "JOB", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color JobCompleteColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "JOB_COMPLETE", Color.Black.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "JOB_COMPLETE", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color JobCompleteInvoicedColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "JOB_COMPLETE_INVOICED", Color.Green.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "JOB_COMPLETE_INVOICED", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color JobCompleteNonChargeableColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "JOB_COMPLETE_NONCHARGEABLE", Color.LimeGreen.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "JOB_COMPLETE_NONCHARGEABLE", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// Each job state has its own key, so a job's completion and invoicing state can be
			/// coloured independently. The keys are JOB, JOB_COMPLETE, JOB_COMPLETE_INVOICED,
			/// JOB_COMPLETE_NONCHARGEABLE, JOB_UNALLOCATED and JOB_ENGINEER.
			/// </summary>
			public static Color JobUnallocatedColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "JOB_UNALLOCATED", Color.Firebrick.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "JOB_UNALLOCATED", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color TaskColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "TASK_ITEM", Color.Beige.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "TASK_ITEM", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The White fallback is shared with NonWorkColour.
			/// </summary>
			public static Color EngineerAssignmentColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "ENGINEER_ASSIGNMENT", Color.White.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "ENGINEER_ASSIGNMENT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color ContractEngineerAssignmentColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "CONTRACT_ENGINEER_ASSIGNMENT", Color.SandyBrown.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "CONTRACT_ENGINEER_ASSIGNMENT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The three-argument Color.FromArgb sets alpha to 255, so this fallback is the opaque
			/// value 0xFFC0C0FF before ToArgb turns it into an int.
			/// </summary>
			public static Color ProjectEngineerAssignmentColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "PROJECT_ENGINEER_ASSIGNMENT", Color.FromArgb(192, 192, 255).ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "PROJECT_ENGINEER_ASSIGNMENT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color EditingItemColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "EDITING_ITEM", Color.Pink.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "EDITING_ITEM", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color CallBackColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "CALL_BACK", Color.Red.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "CALL_BACK", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color CallBackCompleteColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "CALL_BACK_COMPLETE", Color.Black.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "CALL_BACK_COMPLETE", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color ContractVisitColour
			{
				get
				{
					// This fallback is built from RGB components rather than a named colour. It is
					// the -344576 example worked above.
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "CONTRACT_VISIT", Color.FromArgb(250, 190, 0).ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "CONTRACT_VISIT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color StaffBirthdayColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "STAFF_BIRTHDAY", Color.Orange.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "STAFF_BIRTHDAY", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color ServiceIncidentColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "SERVICE_INCIDENT", Color.Crimson.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "SERVICE_INCIDENT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color ServiceIncidentColourComplete
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "SERVICE_INCIDENT_COMPLETE", Color.LightPink.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "SERVICE_INCIDENT_COMPLETE", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color TechIncidentColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "TECH_INCIDENT", Color.SkyBlue.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "TECH_INCIDENT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color TechIncidentColourComplete
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "TECH_INCIDENT_COMPLETE", Color.LightGreen.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "TECH_INCIDENT_COMPLETE", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color TechIncidentColourOverdue
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "TECH_INCIDENT_OVERDUE", Color.Red.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "TECH_INCIDENT_OVERDUE", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color NonWorkColour
			{
				get
				{
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "NON_WORK", Color.White.ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "NON_WORK", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static Color OutlookEventColour
			{
				get
				{
					// This is another opaque fallback built from components, giving 0xFFF25022
					// before conversion to an int.
					int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "OUTLOOK_EVENT", Color.FromArgb(242, 80, 34).ToArgb());
					return ColorFromInt(colour);
				}
				set
				{
					TGlobalSetting.Write("SCHEDULER_COLOR", "OUTLOOK_EVENT", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
            public static Color FurloughColour
            {
                get
                {
                    int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "FURLOUGH", Color.LightGray.ToArgb());
                    return ColorFromInt(colour);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER_COLOR", "FURLOUGH", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            /// <summary>
            /// The CERTIFICATE_REMINDER key follows the same read and write pattern, with DarkRed
            /// as its fallback.
            /// </summary>
            public static Color CertificateReminderColour
            {
                get
                {
                    // A deep red in theory not used elsewhere
                    int colour = TGlobalSetting.Read("SCHEDULER_COLOR", "CERTIFICATE_REMINDER", Color.DarkRed.ToArgb());
                    return ColorFromInt(colour);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER_COLOR", "CERTIFICATE_REMINDER", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
        }
		#endregion

		#region Old Nominals Class (merged into new sales structure and then back out again)
		/// <summary>
		/// The public empty constructor makes instances possible, but every member is a static
		/// property of the nested Sales and Purchase classes, so an instance carries no state. All
		/// values are kept as strings under section "NOMINALS", using readable keys that contain
		/// spaces.
		/// </summary>
		public class OldNominals
		{
			public OldNominals()
			{
			}
			/// <summary>
			/// Encapsulates the settings which determine the "default" nominals for invoices and quotes
			/// </summary>
			public class Sales
			{
				/// <summary>
				/// The default General Ledger nominal code for labour items (EG 4000, 4100)
				/// </summary>
				public static string DefaultLabourNominal
				{
					get
					{
						// All five sales getters fall back to the same "4000". Until any of them
						// is written, every sales item type reports one nominal.
						return TGlobalSetting.Read("NOMINALS", "Default labour nominal", "4000");
					}
					set
					{
						// The string is written exactly as given. No format, length or emptiness
						// check is made here.
						TGlobalSetting.Write("NOMINALS", "Default labour nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// The default General Ledger nominal code for material items (EG 4200)
				/// </summary>
				public static string DefaultMaterialsNominal
				{
					get
					{
						return TGlobalSetting.Read("NOMINALS", "Default materials nominal", "4000");
					}
					set
					{
						TGlobalSetting.Write("NOMINALS", "Default materials nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// The default General Ledger nominal code for miscellaneous items (EG 4300)
				/// </summary>
				public static string DefaultMiscNominal
				{
					get
					{
						return TGlobalSetting.Read("NOMINALS", "Default misc nominal", "4000");
					}
					set
					{
						TGlobalSetting.Write("NOMINALS", "Default misc nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// The default General Ledger nominal code for callout items (EG 4400)
				/// </summary>
				public static string DefaultCalloutNominal
				{
					get
					{
						return TGlobalSetting.Read("NOMINALS", "Default callout nominal", "4000");
					}
					set
					{
						TGlobalSetting.Write("NOMINALS", "Default callout nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// The default General Ledger nominal code for carriage items (EG 4500)
				/// </summary>
				public static string DefaultCarriageNominal
				{
					get
					{
						return TGlobalSetting.Read("NOMINALS", "Default carriage nominal", "4000");
					}
					set
					{
						TGlobalSetting.Write("NOMINALS", "Default carriage nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
			}
			/// <summary>
			/// Encapsulates the settings which determine the "default" nominals for purchase orders
			/// </summary>
			public class Purchase
			{
				/// <summary>
				/// The default General Ledger nominal code for carriage items (EG 5500)
				/// </summary>
				public static string DefaultCarriageNominal
				{
					get
					{
						// Purchase keys include the word "purchase", which keeps them apart from
						// the Sales keys "Default carriage nominal" and "Default materials
						// nominal". Without it, sales and purchase would share one stored value.
						// Both purchase getters fall back to "5000".
						return TGlobalSetting.Read("NOMINALS", "Default carriage purchase nominal", "5000");
					}
					set
					{
						TGlobalSetting.Write("NOMINALS", "Default carriage purchase nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// The default General Ledger nominal code for material items (EG 4200)
				/// </summary>
				public static string DefaultMaterialsNominal
				{
					get
					{
						return TGlobalSetting.Read("NOMINALS", "Default materials purchase nominal", "5000");
					}
					set
					{
						TGlobalSetting.Write("NOMINALS", "Default materials purchase nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
			}
		}
		#endregion

		#region Print Settings
        /// <summary>
        /// Print settings use two stores. The logo document, base template and action list IDs go
        /// through TGlobalSetting with a lock mode. The paper source and the three flags go through
        /// TUserSetting, whose Write takes no lock mode.
        /// </summary>
        public class PrintSettings
		{
			public static int CompanyLogoDocumentID
			{
				get
				{
					// -1 is the value returned when Read falls back to its default, so a caller
					// gets -1 for an ID that was never written.
					return TGlobalSetting.Read("PRINT_SETTING", "COMPANYLOGODOCID", -1);
				}
				set
				{
                    TGlobalSetting.Write("PRINT_SETTING", "COMPANYLOGODOCID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			// 161627
			public static int BaseReportTemplateID
			{
				get
				{
                    // Uses the same "PRINT_SETTING" section and the same -1 fallback as
                    // CompanyLogoDocumentID, with a different key.
                    return TGlobalSetting.Read("PRINT_SETTING", "BASE_REPORT_TEMPLATE_ID", -1);
				}
				set
				{
                    TGlobalSetting.Write("PRINT_SETTING", "BASE_REPORT_TEMPLATE_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
            public static string LastPaperSource
            {
                get     
                {
                    // Falls back to an empty string when Read uses its default. The setter stores
                    // whatever string it is given, unchecked.
                    return Garrora.Data.TUserSetting.Read("PRINT_SETTING", "LAST_PAPER_SOURCE", "");
                }
                set
                {
                    Garrora.Data.TUserSetting.Write("PRINT_SETTING", "LAST_PAPER_SOURCE", value);
                }
            }
            public static bool ColourPrint
            {
                get
                {
                    // Colour printing is on by default.
                    return Garrora.Data.TUserSetting.Read("PRINT_SETTING", "COLOUR_PRINT", true);
                }
                set
                {
                    Garrora.Data.TUserSetting.Write("PRINT_SETTING", "COLOUR_PRINT", value);
                }
            }
            // 21229
            public static bool OverrideFilterInObjectTree
            {
                get
                {
                    // Falls back to true, so the override is on until it is written as false.
                    return TUserSetting.Read("PRINT_SETTING", "OVERRIDE_FILTER_IN_OBJECT_TREE", true);
                }
                set
                {
                    TUserSetting.Write("PRINT_SETTING", "OVERRIDE_FILTER_IN_OBJECT_TREE", value);
                }
            }
			/// <summary>
			/// The equipment and general action list IDs have separate keys. Setting one does not
			/// change the other, and each falls back to -1 on its own.
			/// </summary>
			public static int DEFAULT_ACTIONLIST_EQUIPMENT_MODULE
			{
				get
				{
					return TGlobalSetting.Read("PRINT_SETTING", "DEFAULT_ACTIONLIST_EQUIPMENT_MODULE", -1);
				}
				set
				{
					TGlobalSetting.Write("PRINT_SETTING", "DEFAULT_ACTIONLIST_EQUIPMENT_MODULE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static int DEFAULT_ACTIONLIST_MODULE
			{
				get
				{
					return TGlobalSetting.Read("PRINT_SETTING", "DEFAULT_ACTIONLIST_MODULE", -1);
				}
				set
				{
					TGlobalSetting.Write("PRINT_SETTING", "DEFAULT_ACTIONLIST_MODULE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static bool DismissFirsttimeVideoScreen
			{
				get
				{
                    // Falls back to false. The key is written in upper case with no separators, so
                    // a new accessor for it must spell it exactly "DISMISSFIRSTTIMEVIDEOSCREEN".
                    return TUserSetting.Read("PRINT_SETTING", "DISMISSFIRSTTIMEVIDEOSCREEN", false);
				}
				set
				{
                    TUserSetting.Write("PRINT_SETTING", "DISMISSFIRSTTIMEVIDEOSCREEN", value);
				}
			}
		}
		#endregion

		#region Work Hours
		/// <summary>
		/// Encapsulates the settings that define working hours for the organisation
		/// </summary>
		public class WorkHours
		{
			/// <summary>
			/// Each getter builds its fallback from DateTime.Now's year, month and day plus a fixed
			/// time, so the fallback's date is the day the getter runs. For example, a read made
			/// mid-afternoon returns that same day at 09:00:00. The constructor used gives
			/// DateTimeKind.Unspecified.
			/// </summary>
			public static DateTime DefaultStartTime
			{
				get
				{
					// Default this to 9am today
					return TGlobalSetting.Read("WORK_HOURS", "DEFAULT START TIME", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0));
				}
				set
				{
					// The whole DateTime is written, date part included. Nothing here reduces it
					// to a time of day.
					TGlobalSetting.Write("WORK_HOURS", "DEFAULT START TIME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The fallback is 17:30:00 on the current day.
			/// </summary>
			public static DateTime DefaultEndTime
			{
				get
				{
					// Default this to 5:30pm today
					return TGlobalSetting.Read("WORK_HOURS", "DEFAULT END TIME", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 30, 0));
				}
				set
				{
					TGlobalSetting.Write("WORK_HOURS", "DEFAULT END TIME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// The lunch fallbacks are 13:00 and 14:00. No setter checks that start, lunch start,
			/// lunch end and end are in order, so any combination can be stored.
			/// </summary>
			public static DateTime DefaultLunchStartTime
			{
				get
				{
					// Default this to 1pm today
					return TGlobalSetting.Read("WORK_HOURS", "DEFAULT LUNCH START TIME", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 13, 0, 0));
				}
				set
				{
					TGlobalSetting.Write("WORK_HOURS", "DEFAULT LUNCH START TIME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static DateTime DefaultLunchEndTime
			{
				get
				{
					// Default this to 2pm today
					return TGlobalSetting.Read("WORK_HOURS", "DEFAULT LUNCH END TIME", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 14, 0, 0));
				}
				set
				{
					TGlobalSetting.Write("WORK_HOURS", "DEFAULT LUNCH END TIME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
		} 
		#endregion

		#region Time Sheets
		/// <summary>
		/// Encapsulates the settings that define how time sheets are managed
		/// </summary>
		public class TimeSheets
		{
			/// <summary>
			/// When set travel time counts towards job time
			/// </summary>
			public static bool CombineTravelWithJob
			{
				// Time sheet options live under section "TIMESHEETS". This flag falls back to
				// false, while the three Split flags below fall back to true.
				get
				{
					return TGlobalSetting.Read("TIMESHEETS", "Combine travel time with job time", false);
				}
				set
				{
					TGlobalSetting.Write("TIMESHEETS", "Combine travel time with job time", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// When set, travel time is summed into a single whole TRAVEL key. When not set, travel is summed as TRAVEL OUT and TRAVEL RETURN
			/// </summary>
			public static bool SplitOutwardAndReturnTravel
			{
				get
				{
					// Falls back to true, so travel is split unless it is written as false.
					return TGlobalSetting.Read("TIMESHEETS", "Split outward and return travel", true);
				}
				set
				{
					TGlobalSetting.Write("TIMESHEETS", "Split outward and return travel", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
            /// <summary>
            /// When set, non work time is summed as dichotomous pairs (eg Paid Lunch, Unpaid Tea). When not set it is all summed as a single total for everything
            /// </summary>
            public static bool SplitPaidNonPaidNonWork
            {
                get
                {
                    // Key text must match exactly between getter and setter, including "non-work"
                    // with its hyphen and "non-paid".
                    return TGlobalSetting.Read("TIMESHEETS", "Split non-work times into paid and non-paid", true);
                }
                set
                {
                    TGlobalSetting.Write("TIMESHEETS", "Split non-work times into paid and non-paid", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            /// <summary>
            /// When set, absenteeism is summed as a dichotomous pairs (eg AUTH ABSENT, UNAUTH ABSENT). When not set, it is all summed as a single total for everything
            /// </summary>
            public static bool SplitAuthorisedNonAuthorisedAbsent
            {
                get
                {
                    // Falls back to true. As with the other split flags, only the stored bool is
                    // kept here, and the summing itself is done elsewhere.
                    return TGlobalSetting.Read("TIMESHEETS", "Split authorised and non authorised absenteeism", true);
                }
                set
                {
                    TGlobalSetting.Write("TIMESHEETS", "Split authorised and non authorised absenteeism", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
			/// <summary>
			/// The number of decimal places to show in time sheet analysis (whether for the time sheet itself or the work schedule analysis)
			/// </summary>
			public static int AnalysisDecimalPlaces
			{
				get
				{
					// The key is spelled "Analysys", and the getter and setter must both use that
					// exact spelling. The getter returns the stored int unclamped and falls back
					// to 2.
					return TGlobalSetting.Read("TIMESHEETS", "Analysys decimal places", 2);
				}
				set
				{
					// Negative input is clamped before writing, so -3 is stored as 0 while 3 is
					// stored as 3. There is no upper bound.
					if (value < 0)
						value = 0;
					TGlobalSetting.Write("TIMESHEETS", "Analysys decimal places", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// Perform cumulative rounding (eg if there are 3 X .175 units, instead of 0.18, 0.18, 0.18 they will be rounded to 0.18, 035, 05
			/// </summary>
			public static bool AnalysisCumulativeRounding
			{
				get
				{
					// Falls back to true, so cumulative rounding is on until written as false.
					return TGlobalSetting.Read("TIMESHEETS", "Analysis cumulative rounding", true);
				}
				set
				{
					TGlobalSetting.Write("TIMESHEETS", "Analysis cumulative rounding", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// Decimal is 0 and HoursAndMinutes is 1. The setting is stored as the member name, not
			/// the number.
			/// </summary>
			public enum eAnalysisDisplayFormat
			{
				Decimal,
				HoursAndMinutes
			}
			public static eAnalysisDisplayFormat AnalysisDisplayFormat
			{
				get
				{
					// ret starts as Decimal so that the catch path has a value to return.
					eAnalysisDisplayFormat ret = eAnalysisDisplayFormat.Decimal;
					// The fallback passed to Read is the text "Decimal". The variable holds
					// whatever Read returns, whether that is a stored value or the fallback.
					string defaultReturned = TGlobalSetting.Read("TIMESHEETS", "Analysis time display format", eAnalysisDisplayFormat.Decimal.ToString());
					try
					{
						// This Enum.Parse overload is case-sensitive. "HoursAndMinutes" parses,
						// but "hoursandminutes" throws and leaves ret as Decimal. Numeric text
						// also parses, so "1" gives HoursAndMinutes.
						ret = (eAnalysisDisplayFormat)Enum.Parse(typeof(eAnalysisDisplayFormat), defaultReturned);
					}
					catch
					{
						// Unparseable values fall back to decimal
					}
					return ret;
				}
				set
				{
					// ToString writes the member name. Renaming an enum member would make text
					// stored earlier unparseable, and the getter would then return Decimal.
					TGlobalSetting.Write("TIMESHEETS", "Analysis time display format", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static bool CombinedAbsentPaid
			{
				get
				{
					// Falls back to true. The value is a separate key from the Split flags above,
					// and nothing here links the two.
					return TGlobalSetting.Read("TIMESHEETS", "Combined absenteeism paid", true);
				}
				set
				{
					TGlobalSetting.Write("TIMESHEETS", "Combined absenteeism paid", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static bool CombinedNonWorkPaid
			{
				get
				{
					// Falls back to true, matching CombinedAbsentPaid. The key is "Combined non
					// work paid", spelled without hyphens, unlike the split non-work key.
					return TGlobalSetting.Read("TIMESHEETS", "Combined non work paid", true);
				}
				set
				{
					TGlobalSetting.Write("TIMESHEETS", "Combined non work paid", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
		}
		#endregion


	}

}
