/*
 * Holds sales order options as static properties on Settings.SalesOrders, each calling Read on get
 * and Write on set for one section and key, with no caching. The nested classes follow the quote
 * layout with SO_ sections in place of QUOTE_ ones, so their values stay apart from the quote
 * settings even where the key texts match.
 */
namespace Garrora
{
    public partial class Settings
    {
        public class SalesOrders
        {
            /// <summary>
            /// The one TUserSetting property in the file; the others all go through TGlobalSetting.
            /// </summary>
            public static bool EnableCategoryColouring
            {
                get { return Garrora.Data.TUserSetting.Read("SO", "SO_COLOURING_CATEGORY", false); }
                set { Garrora.Data.TUserSetting.Write("SO", "SO_COLOURING_CATEGORY", value); }
            }
            public class InvoiceCreation
            {
                public static bool MergeCarriage
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_INVOICE_CREATION", "Merge Carriage", true); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_INVOICE_CREATION", "Merge Carriage", value); }
                }
                /// <summary>
                /// Passes Read text naming a Sales Order, where the quote creation classes pass
                /// text naming a Quote.
                /// </summary>
                public static string SingleItemText
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_INVOICE_CREATION", "Single Item Text", "For order as detailed in the attached Sales Order"); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_INVOICE_CREATION", "Single Item Text", value); }
                }
                /// <summary>
                /// A free-form string: any text can be written, and the getter returns it as stored
                /// without checking it against a list of methods.
                /// </summary>
                public static string DefaultCreateMethod
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_INVOICE_CREATION", "Default Create Method", "Separately"); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_INVOICE_CREATION", "Default Create Method", value); }
                }
            }
            public class JobCreation
            {
                public static bool MergeCarriage
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_JOB_CREATION", "Merge Carriage", true); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_JOB_CREATION", "Merge Carriage", value); }
                }
                public static string SingleItemText
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_JOB_CREATION", "Single Item Text", "For order as detailed in the attached Sales Order"); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_JOB_CREATION", "Single Item Text", value); }
                }
                public static string DefaultCreateMethod
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_JOB_CREATION", "Default Create Method", "Separately"); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_JOB_CREATION", "Default Create Method", value); }
                }
            }
            /// <summary>
            /// Holds only a prefix and a category ID, with no default status, unlike
            /// Quotes.Defaults.
            /// </summary>
            public class Defaults
            {
                public static string DefaultPrefix
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_DEFAULTS", "Default Prefix", ""); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_DEFAULTS", "Default Prefix", value); }
                }
                public static int DefaultCategoryID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_DEFAULTS", "Default Category", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_DEFAULTS", "Default Category", value); }
                }
            }
            public class Numbering
            {
                /// <summary>
                /// SO_NUMBERING keeps this starting number apart from the quote one; the setter
                /// stores any int without a range check.
                /// </summary>
                public static int StartingNumber
                {
                    get { return Garrora.Data.TGlobalSetting.Read("SO_NUMBERING", "Starting Sales Order Number", 1); }
                    set { Garrora.Data.TGlobalSetting.Write("SO_NUMBERING", "Starting Sales Order Number", value); }
                }
            }
        }
    }
}
