/*
 * Carries callbacks that let certificate windows query the application mode, registration status,
 * numbering mode and privileges, and ask for actions such as applying or creating templates,
 * output, numbering, reminders, field unlocking and history. Each property is a plain settable
 * delegate with no default value, so any callback that is not assigned stays null.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Application;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Print;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using System;

namespace NorvaRo.Controls.ApplicationWindows
{
    public class ExternalCertificateFunctions
    {

        public Func<ApplicationCommon.eApplicationMode> GetApplicationMode { get; set; }

        public Action<TCertificateData> CertificateUpdateProcess { get; set; }

        public Action<Certificate, Builder> RequestSpellcheckStart { get; set; }

        public Func<ApplicationCommon.eRegistrationStatus> GetRegistrationStatus { get; set; }

        public Action<Certificate, TCertificateData, CertificateRecovery, int> ApplyTemplate { get; set; }

        public Action<int> CreateTemplate { get; set; }

        public Action<Certificate, TCertificateData, eOutputMode, string, CertificatePrintMode> OutputCertificate { get; set; }

        public Action<Certificate, TCertificateData, TVerifiedTemplate> ApplyNumber { get; set; }

        public Action<TCertificateData, Certificate> RemoveNumber { get; set; }

        public Action<TCertificateData> CreateReminder { get; set; }

        public Action<int> OpenReminder { get; set; }

        public Action<Certificate, TCertificateData, LockPackage, IHasBinding> UnlockField { get; set; }

        public Func<ApplicationCommon.eNumberMode> GetNumberingMode { get; set; }
 
        /// <summary>
        /// Takes a privilege value and returns whether it is held.
        /// </summary>
        public Func<Garrora.TConst.ePriv, bool> CheckPriv { get; set; }

        public Action<int> ViewCertHistory { get; set; }

    }
}
