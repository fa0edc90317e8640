/*
 * Requires a settable string Barcode on the implementer.
 */
namespace Garrora.Interfaces
{
    public interface IHasBarcode
    {
        string Barcode { get; set; }
    }
}
