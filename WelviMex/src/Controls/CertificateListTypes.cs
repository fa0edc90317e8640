/*
 * Declares the handler delegate for focused-row-handle changes and two enums for certificate
 * lists: a flags enum of list modes and a menu item type enum.
 */
using System;

namespace WelviMex.Controls
{
    public delegate void FocusedRowHandleChangingEventHandler(object sender, FocusedRowHandleChangingEventArgs e);

    /// <summary>
    /// Values are distinct powers of two, so modes combine with bitwise OR (Local | Server = 3),
    /// and None = 0 means no flag is set.
    /// </summary>
    [Flags]
    public enum eCertListMode
    {
        None = 0,
        Local = 1,
        Server = 2,
        Template = 4,
        SearchResults = 8,
        SentTo = 16,
        FieldModeUploaded = 32
    }

    public enum eMenuItemType
    {
        CreateTemplate,
        CompleteCertificate,
        UncompleteCertificate,
        MarkAsVoid,
        UnmarkAsVoid,
        CreateReminder,
        SendToEngineer,
        Unlock,
        SyncInfo,
        Merge,
        Email,
        PDF,
        Print,
        Export,
        NONE,
        FindInMainList,
        SetCertificateProperty,
        CertificateHistory
    }
}
