/*
 * Groups quote options into nested static classes, each property tying one section and key to a
 * bool, int or string through TGlobalSetting, or through TUserSetting for the two colouring flags.
 * Nothing is cached: every get calls Read and every set calls Write straight away. The section
 * string, not the class, keeps values apart, so SOCreation, JobCreation and InvoiceCreation each
 * hold their own Merge Carriage, Single Item Text and Default Create Method under
 * QUOTE_SO_CREATION, QUOTE_JOB_CREATION and QUOTE_INVOICE_CREATION.
 */
namespace Garrora
{
    public partial class Settings
    {
        public class Quotes
        {
            /// <summary>
            /// The colouring flags use the QUOTE section with TUserSetting, unlike the rest of the
            /// file, which uses TGlobalSetting.
            /// </summary>
            public static bool EnableStatusColouring
            {
                get { return Garrora.Data.TUserSetting.Read("QUOTE", "QUOTE_COLOURING_STATUS", false); }
                set { Garrora.Data.TUserSetting.Write("QUOTE", "QUOTE_COLOURING_STATUS", value); }
            }
            public static bool EnableCategoryColouring
            {
                get { return Garrora.Data.TUserSetting.Read("QUOTE", "QUOTE_COLOURING_CATEGORY", false); }
                set { Garrora.Data.TUserSetting.Write("QUOTE", "QUOTE_COLOURING_CATEGORY", value); }
            }
            public class Numbering
            {
                /// <summary>
                /// QUOTE_NUMBERING is a different section from the sales order numbering one, so
                /// the two starting numbers are independent; the setter writes any int, zero and
                /// negatives included, without a range check.
                /// </summary>
                public static int StartingNumber
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_NUMBERING", "Starting Quote Number", 1); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_NUMBERING", "Starting Quote Number", value); }
                }
            }
            public class Defaults
            {
                /// <summary>
                /// The key texts Default Prefix and Default Category recur under SO_DEFAULTS and
                /// JOBSHEETS_DEFAULTS; only the section string keeps these quote values apart, so
                /// renaming a section here makes the getter read a different entry from the one
                /// already stored.
                /// </summary>
                public static string DefaultPrefix
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_DEFAULTS", "Default Prefix", ""); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_DEFAULTS", "Default Prefix", value); }
                }
                /// <summary>
                /// The ID properties pass -1 as the third argument to Read, and their setters store
                /// any int without a check.
                /// </summary>
                public static int DefaultCategoryID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_DEFAULTS", "Default Category", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_DEFAULTS", "Default Category", value); }
                }
                public static int DefaultStatusID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_DEFAULTS", "Default Status", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_DEFAULTS", "Default Status", value); }
                }
                public static bool CopyTravelTimes
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_DEFAULTS", "COPY_TRAVEL_TIMES", false); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_DEFAULTS", "COPY_TRAVEL_TIMES", value); }
                }
                /// <summary>
                /// Written with block bodies but behaves like the one-line properties around it:
                /// one Read per get, one Write per set.
                /// </summary>
                public static bool CopyLabourItemTimes
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("QUOTE_DEFAULTS", "COPY_LABOUR_TIMES", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("QUOTE_DEFAULTS", "COPY_LABOUR_TIMES", value);
                    }
                }
                public static bool IncludeCalloutWhenCreatingFromJob
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("QUOTE_DEFAULTS", "INCLUDE_CALLOUT_FROM_JOB", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("QUOTE_DEFAULTS", "INCLUDE_CALLOUT_FROM_JOB", value);
                    }
                }
            }
            public class SOCreation
            {
                public static bool MergeCarriage
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_SO_CREATION", "Merge Carriage", true); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_SO_CREATION", "Merge Carriage", value); }
                }
                /// <summary>
                /// The text passed to Read here names a Quote, while the sales order creation
                /// classes pass text naming a Sales Order.
                /// </summary>
                public static string SingleItemText
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_SO_CREATION", "Single Item Text", "For order as detailed in the attached Quote"); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_SO_CREATION", "Single Item Text", value); }
                }
                /// <summary>
                /// A free-form string: the setter stores any text and the getter returns it
                /// unparsed, so code comparing it against Separately or another method has to match
                /// the stored spelling exactly.
                /// </summary>
                public static string DefaultCreateMethod
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_SO_CREATION", "Default Create Method", "Separately"); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_SO_CREATION", "Default Create Method", value); }
                }
                public static int DefaultLabourProduct
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_SO_CREATION", "Default labour product", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_SO_CREATION", "Default labour product", value); }
                }
                public static bool SetSOItemQtytoHrs
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_SO_CREATION", "Set SO Item Qty to Hrs", false); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_SO_CREATION", "Set SO Item Qty to Hrs", value); }
                }
            }
            public class JobCreation
            {
                public static bool MergeCarriage
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_JOB_CREATION", "Merge Carriage", true); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_JOB_CREATION", "Merge Carriage", value); }
                }
                /// <summary>
                /// Among the quote creation classes, only JobCreation has a Merge Callout key.
                /// </summary>
                public static bool MergeCallout
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_JOB_CREATION", "Merge Callout", true); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_JOB_CREATION", "Merge Callout", value); }
                }
                public static string SingleItemText
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_JOB_CREATION", "Single Item Text", "For order as detailed in the attached Quote"); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_JOB_CREATION", "Single Item Text", value); }
                }
                public static string DefaultCreateMethod
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_JOB_CREATION", "Default Create Method", "Separately"); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_JOB_CREATION", "Default Create Method", value); }
                }
                /// <summary>
                /// A raw int with 0 passed to Read; the setter writes any int, and nothing in this
                /// class maps the number to a named option.
                /// </summary>
                public static int QuoteNotesTarget
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_JOB_CREATION", "Quote_Notes_Target", 0); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_JOB_CREATION", "Quote_Notes_Target", value); }
                }
            }
            /// <summary>
            /// Repeats the first three SOCreation properties under QUOTE_INVOICE_CREATION, without
            /// the labour product or hours settings.
            /// </summary>
            public class InvoiceCreation
            {
                public static bool MergeCarriage
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_INVOICE_CREATION", "Merge Carriage", true); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_INVOICE_CREATION", "Merge Carriage", value); }
                }
                public static string SingleItemText
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_INVOICE_CREATION", "Single Item Text", "For order as detailed in the attached Quote"); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_INVOICE_CREATION", "Single Item Text", value); }
                }
                public static string DefaultCreateMethod
                {
                    get { return Garrora.Data.TGlobalSetting.Read("QUOTE_INVOICE_CREATION", "Default Create Method", "Separately"); }
                    set { Garrora.Data.TGlobalSetting.Write("QUOTE_INVOICE_CREATION", "Default Create Method", value); }
                }
            }
        }
    }
}
