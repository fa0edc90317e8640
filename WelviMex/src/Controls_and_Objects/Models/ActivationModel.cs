using System;
using Garrora;
using Core.Licensing;
using Garrora.CertificateBuilder.Core.Application;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The registration state of this copy, read from the activation that start-up checked
    /// (TContext.Current.ActivationInfo), and its support cover.
    /// </summary>
    public static class ActivationModel
    {
        public class CoverStatus
        {
            public bool HasCover { get; set; }
            public DateTime? ExpiryDate { get; set; }
        }

        /// <summary>
        /// Registered only with a product code that was checked and paid for; a demo code is a
        /// trial, an expired code keeps the trial policy, and no code is not registered.
        /// </summary>
        public static ApplicationCommon.eRegistrationStatus GetRegistrationStatus()
        {
            Activation activation = TContext.Current.ActivationInfo;
            if (activation == null || string.IsNullOrEmpty(activation.ActivationCode))
                return ApplicationCommon.eRegistrationStatus.NotRegistered;
            if (activation.Expired)
                return ApplicationCommon.eRegistrationStatus.RegisteredTrialPolicy;
            if (activation.Demo || !activation.PaidFor)
                return ApplicationCommon.eRegistrationStatus.Trial;
            return ApplicationCommon.eRegistrationStatus.Registered;
        }

        public static string GetSoftwareRegistrationStatusForDisaply()
        {
            switch (GetRegistrationStatus())
            {
                case ApplicationCommon.eRegistrationStatus.Registered:
                    return "Registered";
                case ApplicationCommon.eRegistrationStatus.RegisteredTrialPolicy:
                    return "Expired";
                case ApplicationCommon.eRegistrationStatus.Trial:
                    return "Trial";
                default:
                    return "Unregistered";
            }
        }

        /// <summary>
        /// Asks the update service whether this copy's support cover is current, and keeps the
        /// answer in the support settings.
        /// </summary>
        public static CoverStatus CheckCoverStatus_Online()
        {
            bool firstRun = false;
            CoverStatus status = new CoverStatus();
            try
            {
                status.HasCover = Garrora.Utilities.GarroraCover.CheckGarroraCover(Core.eMajorFlavour.CertMatePlus, null, null, ref firstRun);
                status.ExpiryDate = Settings.System.SupportDenied_ExpiryDate;
            }
            catch (Exception)
            {
                status.HasCover = false;
            }
            return status;
        }
    }
}
