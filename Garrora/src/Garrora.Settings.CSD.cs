/*
 * Exposes the service-desk settings as static properties that go straight through to
 * TGlobalSetting under the "CSD" section, with no caching, so every get reads the store and every
 * set writes it at once. The integer properties read 0 when nothing is stored, and the two string
 * properties in the web jobsheets region read an empty string.
 */
using System.Windows.Forms;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public class GarroraServiceDesk
        {
            /// <summary>
            /// Each key string matches its property name; changing a key without moving the stored
            /// data would make the getter return the default instead of the saved value.
            /// </summary>
            public static int QuoteTemplateStatusParentClassificationID
            {
                get
                {
                    // A zero result cannot be told apart from an ID that was never set, because 0
                    // is also the default passed to the read.
                    return TGlobalSetting.Read("CSD", "QuoteTemplateStatusParentClassificationID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteTemplateStatusParentClassificationID", value);
                }
            }
            public static int QuoteTemplateStatusPaidID
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "QuoteTemplateStatusPaidID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteTemplateStatusPaidID", value);
                }
            }
            public static int QuoteTemplateStatusPendingID
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "QuoteTemplateStatusPendingID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteTemplateStatusPendingID", value);
                }
            }
            public static int QuoteTemplateStatusCompleteID
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "QuoteTemplateStatusCompleteID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteTemplateStatusCompleteID", value);
                }
            }
            /// <summary>
            /// Unlike its neighbours this key has no "Template" in it, so it is a separate stored
            /// value from QuoteTemplateStatusCompleteID.
            /// </summary>
            public static int QuoteStatusCompleteID
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "QuoteStatusCompleteID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteStatusCompleteID", value);
                }
            }
            public static int QuoteTemplateEstimatedHoursID
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "QuoteTemplateEstimatedHoursID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteTemplateEstimatedHoursID", value);
                }
            }
            public static int QuoteTemplateContactID
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "QuoteTemplateContactID", 0);
                }
                set
                {
                    TGlobalSetting.Write("CSD", "QuoteTemplateContactID", value);
                }
            }


            #region "web jobsheets"

            /// <summary>
            /// The text is returned and stored exactly as given; nothing here parses or checks its
            /// contents, so callers must interpret it themselves.
            /// </summary>
            public static string ProcessQuoteCategoryIDs
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "ProcessQuoteCategoryIDs", "");
                }
                set
                {
                    TGlobalSetting.Write("CSD", "ProcessQuoteCategoryIDs", value);
                }
            }
            public static string ProcessInvoiceCategoryIDs
            {
                get
                {
                    return TGlobalSetting.Read("CSD", "ProcessInvoiceCategoryIDs", "");
                }
                set
                {
                    TGlobalSetting.Write("CSD", "ProcessInvoiceCategoryIDs", value);
                }
            }

            #endregion
        }
    }
}
