/*
 * Lists the kinds of sync as an enum numbered from 0, so Undefined is 0 and is also the value of
 * an unset field of this type.
 */
namespace Core
{
    /// <summary>
    /// What a sync (Skynet, device or accounts package) exchanges.
    /// </summary>
    public enum eSyncFlavour
    {
        Undefined,
        /// <summary>
        /// Not (1) and NONE (2) are separate values from Undefined, so a test for one matches
        /// neither of the others.
        /// </summary>
        Not,
        NONE,
        Certificate,
        Certificates,
        CertificateTemplates,
        Clikjobs,
        Cloud,
        Device,
        ELLATRACertificates,
        Engineer,
        Engineer_OnlyWhatIsContactSync,
        GarroraJobs,
        GarroraJobsExternal,
        GarroraSnagging,
        Job,
        lite,
        Normal,
        OnlyContactSync,
        Prospect,
        QuickBooks,
        Sage200,
        SkyNet,
        Xero
    }
}
