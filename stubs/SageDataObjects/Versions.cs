// Stand-in for Sage 50 Accounts Data Objects: one namespace per Data Objects release (16 to 28),
// as the provider names them; each holds its engine, workspace, stock transaction and the coded
// values of that release (see SageDataObjects.cs).

namespace SageDataObject160
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(16) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject170
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(17) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject180
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(18) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject190
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(19) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject200
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(20) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject210
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(21) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject220
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(22) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject230
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(23) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject240
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(24) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject250
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(25) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject260
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(26) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject270
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(27) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}

namespace SageDataObject280
{
    public class SDOEngine : SageDataObjects.EngineBase { public SDOEngine() : base(28) { } }
    public class WorkSpace : SageDataObjects.WorkSpaceBase { }
    public class StockTran : SageDataObjects.PostItem { }
    public enum TransType : byte { sdoSI = 1, sdoSC = 2, sdoSR = 3, sdoSA = 4, sdoSD = 5, sdoPI = 6, sdoPC = 7, sdoPP = 8, sdoPA = 9, sdoPD = 10, sdoBR = 11, sdoBP = 12, sdoJD = 13, sdoJC = 14 }
    public enum LedgerType { sdoLedgerInvoice = 0, sdoLedgerService = 1, sdoLedgerCredit = 2, sdoLedgerServiceCredit = 3, sdoLedgerPurchaseInvoice = 4, sdoLedgerPurchaseCredit = 5 }
    public enum InvoiceType : byte { sdoProductInvoice = 0, sdoServiceInvoice = 1, sdoProductCredit = 2, sdoServiceCredit = 3, sdoProductProforma = 4, sdoServiceProforma = 5, sdoProductQuotation = 6, sdoServiceQuotation = 7, sdoSopInvoice = 8, sdoSopQuote = 9, sdoSopProforma = 10, sdoPurchaseInvoice = 11 }
    public enum AgedMode { sdoAgedByTransactionDate = 0, sdoAgedByCalendarMonth = 1 }
    public enum StockTransType : byte { sdoAI = 1, sdoAO = 2, sdoGI = 3, sdoGO = 4 }
}
