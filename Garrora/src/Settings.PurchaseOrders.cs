/*
 * Holds purchase order options as static properties stored through TGlobalSetting. Numbering is
 * under PO_NUMBERING, the PICreation options are under PO_PI_CREATION, category and prefix
 * defaults are under PO_DEFAULTS, and two flags are under PO. Each getter passes a default, and
 * each setter writes to the same section and key.
 */
using System;
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        #region PO Stuff
        public class PurchaseOrders
        {
            public class Numbering
            {
                public static int StartingNumber
                {
                    get { return TGlobalSetting.Read("PO_NUMBERING", "Starting PO Number", 1); }
                    set { TGlobalSetting.Write("PO_NUMBERING", "Starting PO Number", value); }
                }
            }

            public class PICreation
            {
                public static bool MergeCarriage
                {
                    // Defaults to true, the only PICreation option that is a bool.
                    get { return TGlobalSetting.Read("PO_PI_CREATION", "Merge Carriage", true); }
                    set { TGlobalSetting.Write("PO_PI_CREATION", "Merge Carriage", value); }
                }

                public static string SingleItemText
                {
                    // The fixed sentence passed as the default is what callers get only while no
                    // text has been stored; after a write, the stored text is returned instead.
                    get { return TGlobalSetting.Read("PO_PI_CREATION", "Single Item Text", "Invoice for order as detailed in the attached PO"); }
                    set { TGlobalSetting.Write("PO_PI_CREATION", "Single Item Text", value); }
                }

                public static string DefaultCreateMethod
                {
                    // The mode is plain text with "Separately" as its default. Any string can be
                    // written and the getter returns it unchecked, so code that compares against
                    // it must use the exact stored spelling.
                    get { return TGlobalSetting.Read("PO_PI_CREATION", "Default Create Method", "Separately"); }
                    set { TGlobalSetting.Write("PO_PI_CREATION", "Default Create Method", value); }
                }
            }

            public class Defaults
            {
                public static int DefaultCategoryID
                {
                    // -1 is returned when no category ID has been stored, the same as in the other
                    // defaults classes, and only PO_DEFAULTS tells them apart.
                    get { return TGlobalSetting.Read("PO_DEFAULTS", "Default category ID", -1); }
                    set { TGlobalSetting.Write("PO_DEFAULTS", "Default category ID", value); }
                }

                public static string DefaultPrefix
                {
                    get { return TGlobalSetting.Read("PO_DEFAULTS", "Default Prefix", ""); }
                    set { TGlobalSetting.Write("PO_DEFAULTS", "Default Prefix", value); }
                }
            }
            
            public static bool UseDescriptionFromProductDB
            {
                // The key spells out "products DB" while the property says ProductDB, and the
                // default is true.
                get { return TGlobalSetting.Read("PO", "Use description from products DB", true); }
                set { TGlobalSetting.Write("PO", "Use description from products DB", value); }
            }

            public static bool CopyOwnerCompanyMainToDeliveryAddressFromSO
            {
                // The key SO_ADDRESS_TO_DELIVERY_ADDRESS has little in common with the property
                // name, and the flag defaults to false.
                get { return TGlobalSetting.Read("PO", "SO_ADDRESS_TO_DELIVERY_ADDRESS", false); }
                set { TGlobalSetting.Write("PO", "SO_ADDRESS_TO_DELIVERY_ADDRESS", value); }
            }
        }
        #endregion
    }
}
