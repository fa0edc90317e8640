/*
 * Holds certificate reminders fetched for the diary together with the field names for their
 * subjects.
 */
using Garrora.Data.X;
using System.Collections.Generic;

namespace Garrora.Scheduler
{
    public class DiaryHelperPackageXCertificateReminder : DiaryHelperPackageBase
    {
        public List<XCertificateReminder> CertificateReminders { get; set; }
    }
}
