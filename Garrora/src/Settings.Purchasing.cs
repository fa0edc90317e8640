/*
 * Holds purchasing options as static properties: a cost price mode stored as enum text under
 * PURCHASING, and three flags under PURCHASING_DEFAULTS, all through TGlobalSetting.
 */
using System;
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        #region Purchasing Stuff

        public class Purchasing
        {
            /// <summary>
            /// The member names themselves are what gets stored, so renaming a member makes
            /// existing stored values fail to parse.
            /// </summary>
            public enum ePurchasingProductCostMode{ CalculatedPrice, BaseAndDiscount, BaseOnly};

            public static ePurchasingProductCostMode CostPriceMode
            {
                get
                {
                    ePurchasingProductCostMode ret = ePurchasingProductCostMode.CalculatedPrice;
                    // The mode is read as the enum member's name, with the name of CalculatedPrice
                    // passed as the default.
                    string mode = TGlobalSetting.Read("PURCHASING", "PO product price mode", ePurchasingProductCostMode.CalculatedPrice.ToString());
                    try
                    {
                        // This Enum.Parse overload is case-sensitive and throws on a name it does
                        // not recognise, such as "baseonly". The empty catch then leaves ret at
                        // CalculatedPrice.
                        ret = (ePurchasingProductCostMode)Enum.Parse(typeof(ePurchasingProductCostMode), mode);
                    }
                    catch { }

                    return ret;
                }
                // Writing uses ToString, so the stored text is the member name and matches what
                // the getter parses.
                set { TGlobalSetting.Write("PURCHASING", "PO product price mode", value.ToString()); }
            }

            public static bool UsePOCost
            {
                get { return TGlobalSetting.Read("PURCHASING_DEFAULTS", "Use PO Cost", true); }
                set { TGlobalSetting.Write("PURCHASING_DEFAULTS", "Use PO Cost", value); }
            }

            public static bool CreatePODefaultToSourceQty
            {
                get { return TGlobalSetting.Read("PURCHASING_DEFAULTS", "Create PO default to source qty", false); }
                set { TGlobalSetting.Write("PURCHASING_DEFAULTS", "Create PO default to source qty", value); }
            }

            public static bool IgnoreAvailableQtyWhenCreatingPOPI
            {
                get { return TGlobalSetting.Read("PURCHASING_DEFAULTS", "Ignore available qty create po pi", false); }
                set { TGlobalSetting.Write("PURCHASING_DEFAULTS", "Ignore available qty create po pi", value); }
            }
        }
        #endregion
    }
}
