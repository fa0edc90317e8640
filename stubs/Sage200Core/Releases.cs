// Stand-in for the Sage 200 wrapper assemblies: one namespace per Sage 200 release, as the
// provider names them; each release's classes are the shared ones of Sage200Core_Common.
using Sage200Core_Common;

namespace Sage200Core16
{
    public class Sage200_16_App : Sage200AppBase { }
    public class Sage200_16_Customer : Sage200AccountBase { public Sage200_16_Customer() : base(true) { } }
    public class Sage200_16_Supplier : Sage200AccountBase { public Sage200_16_Supplier() : base(false) { } }
    public static class Sage200_16_CustomerFactory { public static ISage200CoreCustomer Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_16_Customer>(reference, true); }
    public static class Sage200_16_SupplierFactory { public static ISage200CoreSupplier Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_16_Supplier>(reference, false); }
    public class Sage200_16_SalesInvoiceInstrument : Sage200InstrumentBase { public Sage200_16_SalesInvoiceInstrument(Sage200_16_App app) : base("SalesInvoice", 1) { } }
    public class Sage200_16_SalesCreditInstrument : Sage200InstrumentBase { public Sage200_16_SalesCreditInstrument(Sage200_16_App app) : base("SalesCredit", -1) { } }
    public class Sage200_16_PurchaseInvoiceInstrument : Sage200InstrumentBase { public Sage200_16_PurchaseInvoiceInstrument(Sage200_16_App app) : base("PurchaseInvoice", 1) { } }
    public class Sage200_16_PurchaseCreditNoteInstrument : Sage200InstrumentBase { public Sage200_16_PurchaseCreditNoteInstrument(Sage200_16_App app) : base("PurchaseCredit", -1) { } }
    public class Sage200_16_CurrencyCoordinator : Sage200CurrencyCoordinatorBase { public Sage200_16_CurrencyCoordinator(Sage200InstrumentBase instrument) { } }
}

namespace Sage200Core17_r2_sp1
{
    public class Sage200_17_r2_sp1_App : Sage200AppBase { }
    public class Sage200_17_r2_sp1_Customer : Sage200AccountBase { public Sage200_17_r2_sp1_Customer() : base(true) { } }
    public class Sage200_17_r2_sp1_Supplier : Sage200AccountBase { public Sage200_17_r2_sp1_Supplier() : base(false) { } }
    public static class Sage200_17_r2_sp1_CustomerFactory { public static ISage200CoreCustomer Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_17_r2_sp1_Customer>(reference, true); }
    public static class Sage200_17_r2_sp1_SupplierFactory { public static ISage200CoreSupplier Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_17_r2_sp1_Supplier>(reference, false); }
    public class Sage200_17_r2_sp1_SalesInvoiceInstrument : Sage200InstrumentBase { public Sage200_17_r2_sp1_SalesInvoiceInstrument(Sage200_17_r2_sp1_App app) : base("SalesInvoice", 1) { } }
    public class Sage200_17_r2_sp1_SalesCreditInstrument : Sage200InstrumentBase { public Sage200_17_r2_sp1_SalesCreditInstrument(Sage200_17_r2_sp1_App app) : base("SalesCredit", -1) { } }
    public class Sage200_17_r2_sp1_PurchaseInvoiceInstrument : Sage200InstrumentBase { public Sage200_17_r2_sp1_PurchaseInvoiceInstrument(Sage200_17_r2_sp1_App app) : base("PurchaseInvoice", 1) { } }
    public class Sage200_17_r2_sp1_PurchaseCreditNoteInstrument : Sage200InstrumentBase { public Sage200_17_r2_sp1_PurchaseCreditNoteInstrument(Sage200_17_r2_sp1_App app) : base("PurchaseCredit", -1) { } }
    public class Sage200_17_r2_sp1_CurrencyCoordinator : Sage200CurrencyCoordinatorBase { public Sage200_17_r2_sp1_CurrencyCoordinator(Sage200InstrumentBase instrument) { } }
}

namespace Sage200Core18
{
    public class Sage200_18_App : Sage200AppBase { }
    public class Sage200_18_Customer : Sage200AccountBase { public Sage200_18_Customer() : base(true) { } }
    public class Sage200_18_Supplier : Sage200AccountBase { public Sage200_18_Supplier() : base(false) { } }
    public static class Sage200_18_CustomerFactory { public static ISage200CoreCustomer Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_18_Customer>(reference, true); }
    public static class Sage200_18_SupplierFactory { public static ISage200CoreSupplier Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_18_Supplier>(reference, false); }
    public class Sage200_18_SalesInvoiceInstrument : Sage200InstrumentBase { public Sage200_18_SalesInvoiceInstrument(Sage200_18_App app) : base("SalesInvoice", 1) { } }
    public class Sage200_18_SalesCreditInstrument : Sage200InstrumentBase { public Sage200_18_SalesCreditInstrument(Sage200_18_App app) : base("SalesCredit", -1) { } }
    public class Sage200_18_PurchaseInvoiceInstrument : Sage200InstrumentBase { public Sage200_18_PurchaseInvoiceInstrument(Sage200_18_App app) : base("PurchaseInvoice", 1) { } }
    public class Sage200_18_PurchaseCreditNoteInstrument : Sage200InstrumentBase { public Sage200_18_PurchaseCreditNoteInstrument(Sage200_18_App app) : base("PurchaseCredit", -1) { } }
    public class Sage200_18_CurrencyCoordinator : Sage200CurrencyCoordinatorBase { public Sage200_18_CurrencyCoordinator(Sage200InstrumentBase instrument) { } }
}

namespace Sage200Core19
{
    public class Sage200_19_App : Sage200AppBase { }
    public class Sage200_19_Customer : Sage200AccountBase { public Sage200_19_Customer() : base(true) { } }
    public class Sage200_19_Supplier : Sage200AccountBase { public Sage200_19_Supplier() : base(false) { } }
    public static class Sage200_19_CustomerFactory { public static ISage200CoreCustomer Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_19_Customer>(reference, true); }
    public static class Sage200_19_SupplierFactory { public static ISage200CoreSupplier Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_19_Supplier>(reference, false); }
    public class Sage200_19_SalesInvoiceInstrument : Sage200InstrumentBase { public Sage200_19_SalesInvoiceInstrument(Sage200_19_App app) : base("SalesInvoice", 1) { } }
    public class Sage200_19_SalesCreditInstrument : Sage200InstrumentBase { public Sage200_19_SalesCreditInstrument(Sage200_19_App app) : base("SalesCredit", -1) { } }
    public class Sage200_19_PurchaseInvoiceInstrument : Sage200InstrumentBase { public Sage200_19_PurchaseInvoiceInstrument(Sage200_19_App app) : base("PurchaseInvoice", 1) { } }
    public class Sage200_19_PurchaseCreditNoteInstrument : Sage200InstrumentBase { public Sage200_19_PurchaseCreditNoteInstrument(Sage200_19_App app) : base("PurchaseCredit", -1) { } }
    public class Sage200_19_CurrencyCoordinator : Sage200CurrencyCoordinatorBase { public Sage200_19_CurrencyCoordinator(Sage200InstrumentBase instrument) { } }
}

namespace Sage200Core20
{
    public class Sage200_20_App : Sage200AppBase { }
    public class Sage200_20_Customer : Sage200AccountBase { public Sage200_20_Customer() : base(true) { } }
    public class Sage200_20_Supplier : Sage200AccountBase { public Sage200_20_Supplier() : base(false) { } }
    public static class Sage200_20_CustomerFactory { public static ISage200CoreCustomer Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_20_Customer>(reference, true); }
    public static class Sage200_20_SupplierFactory { public static ISage200CoreSupplier Fetch(string reference) => Sage200AccountBase.Fetch<Sage200_20_Supplier>(reference, false); }
    public class Sage200_20_SalesInvoiceInstrument : Sage200InstrumentBase { public Sage200_20_SalesInvoiceInstrument(Sage200_20_App app) : base("SalesInvoice", 1) { } }
    public class Sage200_20_SalesCreditInstrument : Sage200InstrumentBase { public Sage200_20_SalesCreditInstrument(Sage200_20_App app) : base("SalesCredit", -1) { } }
    public class Sage200_20_PurchaseInvoiceInstrument : Sage200InstrumentBase { public Sage200_20_PurchaseInvoiceInstrument(Sage200_20_App app) : base("PurchaseInvoice", 1) { } }
    public class Sage200_20_PurchaseCreditNoteInstrument : Sage200InstrumentBase { public Sage200_20_PurchaseCreditNoteInstrument(Sage200_20_App app) : base("PurchaseCredit", -1) { } }
    public class Sage200_20_CurrencyCoordinator : Sage200CurrencyCoordinatorBase { public Sage200_20_CurrencyCoordinator(Sage200InstrumentBase instrument) { } }
}
