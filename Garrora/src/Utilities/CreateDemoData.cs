using Garrora.Data;
using Garrora.Dev;

namespace Garrora.Utilities
{
    /// <summary>
    /// Fills a new database with demonstration records, in the order they depend on each other:
    /// companies and contacts, products, equipment, then jobs and invoices for those companies.
    /// </summary>
    public static class CreateDemoData
    {
        public static void InsertDemoData(TBase.FeedbackDelegate callBack)
        {
            callBack?.Invoke("Creating demo companies");
            DemoData.CreateDemoCompanies(20);
            DemoData.CreateDemoContact(20);
            callBack?.Invoke("Creating demo products");
            DemoData.CreateDemoProducts(50);
            callBack?.Invoke("Creating demo equipment");
            DemoData.CreateDemoEquipment(20);
            callBack?.Invoke("Creating demo jobs");
            DemoData.CreateDemoJobs(20);
            callBack?.Invoke("Creating demo invoices");
            DemoData.CreateDemoInvoices();
            callBack?.Invoke("");
        }
    }
}
