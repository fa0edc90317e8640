/*
 * Exposes a certificate number with a schema GUID, description, short code, colour hex, source
 * order number and a used flag.
 */
namespace Garrora.Interfaces
{
    public interface IIsCertificateNumber
    {
        string SchemaGUID { get; }

        string Description { get; }

        string ShortCode { get; }

        string BaseColourHex { get; }

        string CreatedFromOrderNumber { get; }

        int Number { get; }

        bool Used { get; }
    }
}
