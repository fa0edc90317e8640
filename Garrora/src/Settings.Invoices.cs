/*
 * Gathers invoice options as static properties: numbering, defaults and creation flags in nested
 * classes, plus list, reminder, category and colouring options on Invoices itself. Values go
 * through TGlobalSetting under INVOICES_NUMBERING, INVOICES_DEFAULTS or INVOICES, except
 * EnableCategoryColouring, which uses TUserSetting. Getters pass a default and setters write to
 * the same section and key. Only RecurringInvoiceDefaultReminderDays changes a value, clamping it
 * on write.
 */
namespace Garrora
{
    using System;
    using Garrora.Data;


    public partial class Settings
    {
        #region Invoices Stuff

        public class Invoices
        {
            public class Numbering
            {
                public static int StartingNumber
                {
                    // Read returns 1 when nothing is stored. Credits keeps its own starting number
                    // under CREDITS_NUMBERING, so the two numbers are set separately.
                    get { return TGlobalSetting.Read("INVOICES_NUMBERING", "Starting Invoice Number", 1); }
                    set { TGlobalSetting.Write("INVOICES_NUMBERING", "Starting Invoice Number", value); }
                }
            }

            public class Defaults
            {
                public static int DefaultCategoryID
                {
                    // -1 is returned when no category ID has been stored. The key text matches the
                    // other defaults classes, and only the INVOICES_DEFAULTS section keeps it
                    // distinct.
                    get { return TGlobalSetting.Read("INVOICES_DEFAULTS", "Default category ID", -1); }
                    set { TGlobalSetting.Write("INVOICES_DEFAULTS", "Default category ID", value); }
                }

                public static string DefaultPrefix
                {
                    get { return TGlobalSetting.Read("INVOICES_DEFAULTS", "Default Prefix", ""); }
                    set { TGlobalSetting.Write("INVOICES_DEFAULTS", "Default Prefix", value); }
                }

                public static string DefaultPrintTaxLabel
                {
                    // The literal "Total Tax" is returned until another label has been written.
                    get { return TGlobalSetting.Read("INVOICES_DEFAULTS", "PrintTaxLabel", "Total Tax"); }
                    set { TGlobalSetting.Write("INVOICES_DEFAULTS", "PrintTaxLabel", value); }
                }

                public static bool DefaultUseInvoiceContactForEmails
                {
                    get { return TGlobalSetting.Read("INVOICES_DEFAULTS", "UseInvoiceContactForEmails", true); }
                    set { TGlobalSetting.Write("INVOICES_DEFAULTS", "UseInvoiceContactForEmails", value); }
                }
            }

            public class Creation
            {   

                /// <summary>
                /// The Creation flags sit in the INVOICES section together with the flags on
                /// Invoices itself, not in a section of their own, and each defaults to false.
                /// </summary>
                public static bool CopyNotesFromQuotes
                {
                    get { return TGlobalSetting.Read("INVOICES", "COPY_NOTES_QUOTES", false); }
                    set { TGlobalSetting.Write("INVOICES", "COPY_NOTES_QUOTES", value); }
                }

                public static bool CopyNotesFromSalesOrders
                {
                    get { return TGlobalSetting.Read("INVOICES", "COPY_NOTES_SALESORDERS", false); }
                    set { TGlobalSetting.Write("INVOICES", "COPY_NOTES_SALESORDERS", value); }
                }

                public static bool CopyNotesFromProjects
                {
                    get { return TGlobalSetting.Read("INVOICES", "COPY_NOTES_PROJECTS", false); }
                    set { TGlobalSetting.Write("INVOICES", "COPY_NOTES_PROJECTS", value); }
                }

                public static bool CopyNotesFromContracts
                {
                    get { return TGlobalSetting.Read("INVOICES", "COPY_NOTES_CONTRACTS", false); }
                    set { TGlobalSetting.Write("INVOICES", "COPY_NOTES_CONTRACTS", value); }
                }

                public static bool OnlyCreateforCustomers
                {
                    get { return TGlobalSetting.Read("INVOICES", "ONLY_CREATE_FOR_CUSTOMERS", false); }
                    set { TGlobalSetting.Write("INVOICES", "ONLY_CREATE_FOR_CUSTOMERS", value); }
                }
            }
            
            public static bool ShowInvoiceAndCreditsInSameList
            {
                get { return TGlobalSetting.Read("INVOICES", "Show invoices and credits in same list", true); }
                set { TGlobalSetting.Write("INVOICES", "Show invoices and credits in same list", value); }
            }

            public static DateTime RecurringInvoiceReminderTime
            {
                // A fixed DateTime with a time part of 08:00 is built on every read and passed as
                // the default.
                get { return TGlobalSetting.Read("INVOICES", "RecurringInvoiceReminderTime", new DateTime(2000, 01, 01, 08, 00, 0)); }
                set { TGlobalSetting.Write("INVOICES", "RecurringInvoiceReminderTime", value); }
            }

            public static int RecurringInvoiceDefaultReminderDays
            {
                get { return TGlobalSetting.Read("INVOICES", "RecurringInvoiceDefaultReminderDays", 0); }
                // Negative values are clamped to 0 before writing, so setting -3 stores 0 while 5
                // is stored as 5. The getter does no check of its own and returns 0 when nothing
                // is stored.
                set 
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    TGlobalSetting.Write("INVOICES", "RecurringInvoiceDefaultReminderDays", value); 
                }
            }

            public static bool RecurringInvoicesEnableReminders
            {
                get { return TGlobalSetting.Read("INVOICES", "RecurringInvoicesEnableReminders", true); }
                set { TGlobalSetting.Write("INVOICES", "RecurringInvoicesEnableReminders", value); }
            } 

            public static bool ForceCategoryOnSave
            {
                get { return TGlobalSetting.Read("INVOICES", "FORCE_CATEGORY_SAVE", false); }
                set { TGlobalSetting.Write("INVOICES", "FORCE_CATEGORY_SAVE", value); }
            }

            public static bool EnableCategoryColouring
            {
                // Unlike every other invoice option, this one goes through TUserSetting instead of
                // TGlobalSetting, so it uses a different store even though its section name
                // matches.
                get { return TUserSetting.Read("INVOICES", "INVOICE_COLOURING_CATEGORY", false); }
                set { TUserSetting.Write("INVOICES", "INVOICE_COLOURING_CATEGORY", value); }
            }
        }
        #endregion
    }
}
