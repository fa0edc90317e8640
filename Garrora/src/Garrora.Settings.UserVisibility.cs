/*
 * Provides one boolean switch per property under the "USERVISIBILITY" section of TUserSetting.
 * Every property reads true when nothing has been stored, so only the switches explicitly set to
 * false read false. Each getter and setter pair passes the same _NAME key constant rather than a
 * literal string, so reads and writes cannot use different keys as long as both accessors keep
 * that constant. Nothing is cached, so every get reads the store again.
 */
using System.Data.SqlClient;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public partial class UserVisibility
        {
            /// <summary>
            /// With no stored value the getter returns true; both accessors use ShowComms_NAME, so
            /// a set changes the same value the getter reads.
            /// </summary>
            public static bool ShowComms
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowComms_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowComms_NAME , value);
                }
            }
            /// <summary>
            /// The key constant is ShowJobsheets_NAME, with a lower-case s that does not match the
            /// property's casing; both accessors must keep using that same constant.
            /// </summary>
            public static bool ShowJobSheets
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowJobsheets_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowJobsheets_NAME, value);
                }
            }
            public static bool ShowContracts
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowContracts_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowContracts_NAME, value);
                }
            }
            public static bool ShowProducts
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowProducts_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowProducts_NAME, value);
                }
            }
            public static bool ShowProjects
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowProjects_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowProjects_NAME , value);
                }
            }
            /// <summary>
            /// ShowInvoices and ShowCredits are stored under separate keys, so switching one off
            /// leaves the other at its own value.
            /// </summary>
            public static bool ShowInvoices
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowInvoices_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowInvoices_NAME, value);
                }
            }
            public static bool ShowSales
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowSales_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowSales_NAME, value);
                }
            }
            public static bool ShowNews
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowNews_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowNews_NAME, value);
                }
            }
            /// <summary>
            /// As with every property here, the setter writes straight to TUserSetting and has no
            /// cache to update, unlike the cached Barcode settings.
            /// </summary>
            public static bool ShowPurchasing
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowPurchasing_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowPurchasing_NAME, value);
                }
            }

            public static bool ShowQuotes
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowQuotes_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowQuotes_NAME , value);
                }
            }
            /// <summary>
            /// A single switch and key cover both sites and equipment; nothing here lets them be
            /// set separately.
            /// </summary>
            public static bool ShowSitesAndEquipment
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowSitesAndEquipment_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowSitesAndEquipment_NAME, value);
                }
            }
            public static bool ShowTools
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowTools_NAME , true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowTools_NAME , value);
                }
            }
            public static bool ShowVehicles
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowVehicles_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowVehicles_NAME , value);
                }
            }          
            public static bool ShowCredits
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowCredits_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowCredits_NAME, value);
                }
            }
            /// <summary>
            /// Stored independently of ShowFGAS and of the FGas class; it reads only its own key.
            /// </summary>
            public static bool ShowCylinders
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowCylinders_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowCylinders_NAME, value);
                }
            }
            public static bool ShowTasks
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowTasks_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowTasks_NAME, value);
                }
            }

            public static bool ShowTechIncidents
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowTechIncidents_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowTechIncidents_NAME, value);
                }
            }
            /// <summary>
            /// Keyed by ShowFGas_NAME, whose casing differs from the property name. This per-user
            /// switch is kept apart from the FGas class, which reads the "FGAS" section through
            /// TGlobalSetting, so changing one never alters the other.
            /// </summary>
            public static bool ShowFGAS
            {
                get
                {
                    return TUserSetting.Read("USERVISIBILITY", ShowFGas_NAME, true);
                }
                set
                {
                    TUserSetting.Write("USERVISIBILITY", ShowFGas_NAME, value);
                }
            }
        }
    }
}
