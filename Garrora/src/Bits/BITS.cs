/*
 * Mirrors native types of the Windows Background Intelligent Transfer Service so they can cross
 * COM interop: job priority, authentication scheme and target, error context, notification flags,
 * and the file, progress and credential structs. AuthenticationScheme and AuthenticationTarget are
 * the public forms, and their values equal the internal BG_AUTH_SCHEME and BG_AUTH_TARGET members
 * (Basic 1 to Passport 5, Server 1, Proxy 2), so a cast converts between them.
 */
namespace Garrora.Bits
{
    using System;
    using System.Runtime.InteropServices;

    internal enum BIT_JOB_PRIORITY
    {
        BG_JOB_PRIORITY_FOREGROUND = 0,
        BG_JOB_PRIORITY_HIGH = 1,
        BG_JOB_PRIORITY_NORMAL = 2,
        BG_JOB_PRIORITY_LOW = 3
    }

    public enum AuthenticationScheme
    {
        Basic = 0x0001,
        Digest = 0x0002,
        Ntlm = 0x0003,
        Negotiate = 0x0004,
        Passport = 0x0005
    }

    public enum AuthenticationTarget
    {
        Server = 0x0001,
        Proxy = 0x0002
    }

    internal enum BG_AUTH_SCHEME
    {
        BG_AUTH_SCHEME_BASIC = 0x0001,
        BG_AUTH_SCHEME_DIGEST,
        BG_AUTH_SCHEME_NTLM,
        BG_AUTH_SCHEME_NEGOTIATE,
        BG_AUTH_SCHEME_PASSPORT
    }


    internal enum BG_AUTH_TARGET
    {
        BG_AUTH_TARGET_SERVER = 1,
        BG_AUTH_TARGET_PROXY
    }

    internal enum BG_ERROR_CONTEXT
    {
        BG_ERROR_CONTEXT_NONE = 0,
        BG_ERROR_CONTEXT_UNKNOWN,
        BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER,
        BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION,
        BG_ERROR_CONTEXT_LOCAL_FILE,
        BG_ERROR_CONTEXT_REMOTE_FILE,
        BG_ERROR_CONTEXT_GENERAL_TRANSPORT
    }

    /// <summary>
    /// Flags let notifications combine; TRANSFERRED with ERROR is 0x0003.
    /// </summary>
    [Flags]
    internal enum BG_JOB_NOTIFICATION_TYPE : uint
    {
        BG_NOTIFY_JOB_TRANSFERRED = 0x0001,
        BG_NOTIFY_JOB_ERROR = 0x0002,
        BG_NOTIFY_DISABLE = 0x0004,
        BG_NOTIFY_JOB_MODIFICATION = 0x0008
    }

    /// <summary>
    /// Both names marshal as pointers to wide strings, in native field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct BG_FILE_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string RemoteName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LocalName;
    }

    /// <summary>
    /// Pack 8 aligns the two 64-bit byte counters; Completed is an int standing for a native
    /// boolean.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct BG_FILE_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public int Completed;
    }

    /// <summary>
    /// Size sets a minimum of 8 bytes, the room for two string pointers in a 32-bit process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BG_BASIC_CREDENTIALS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string UserName;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Password;
    }

    /// <summary>
    /// Holds only the Basic member, in place of the native union of credential kinds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BG_AUTH_CREDENTIALS_UNION
    {
        public BG_BASIC_CREDENTIALS Basic;
    }

    /// <summary>
    /// Target and Scheme come before the credentials, matching native field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct BG_AUTH_CREDENTIALS
    {
        public BG_AUTH_TARGET Target;
        public BG_AUTH_SCHEME Scheme;
        public BG_AUTH_CREDENTIALS_UNION Credentials;
    }
}
