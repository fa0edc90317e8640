using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage50
{
    public partial class SageInvoice : IInvoice, IStringNumbered
    {
    }
}
