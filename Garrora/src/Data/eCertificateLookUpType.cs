namespace Garrora.Data
{
    /// <summary>The list a certificate look-up row belongs to; stored as its number.</summary>
    public enum eCertificateLookUpType
    {
        TypesOfWiring,
        ReferenceMethods,
        Observations,
        ProtectiveDevice
    }
}
