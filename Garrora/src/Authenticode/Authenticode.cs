/*
 * Declares the values used with the Windows WinVerifyTrust API for Authenticode signature checks.
 * These cover allocation method, revocation checking, state actions, provider flags, UI context
 * and choice, and the union choice that says what is verified. WinVerifyTrustResult lists the
 * HRESULT codes the call can return. It is the only public type here, so callers outside the
 * assembly see results but never the inputs.
 */
namespace Garrora.Authenticode
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.Xml;

    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    };

    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    };

    internal enum StateAction
    {
        Ignore = 0,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    };

    /// <summary>
    /// Each member is a separate bit, so members combine with bitwise OR; for example HashOnly with
    /// LifetimeSigning gives 0x00000A00.
    /// </summary>
    internal enum TrustProviderFlags
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800,
    };

    internal enum UIContext
    {
        Execute,
        Install
    };

    /// <summary>
    /// Explicit numbering starts at 1, and the later members follow in sequence, 1 to 4.
    /// </summary>
    internal enum UiChoice
    {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    };

    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    };

    /// <summary>
    /// Backed by uint because error codes such as 0x800b0001 exceed int.MaxValue; Success is zero.
    /// </summary>
    public enum WinVerifyTrustResult : uint
    {
        Success = 0x00000000,
        ProviderUnknown = 0x800b0001,
        ActionUnknown = 0x800b0002,
        SubjectFormUnknown = 0x800b0003,
        SubjectNotTrusted = 0x800b0004,
        FileNotSigned = 0x800b0100,
        SubjectExplicitlyDistrusted = 0x800b0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800B0101,
        SubjectCertificateRevoked = 0x800B010C,
        UntrustedRoot = 0x800b0109,
    }
}
