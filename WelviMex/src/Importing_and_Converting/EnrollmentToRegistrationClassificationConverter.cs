using Garrora.Data;
using System;
using System.Collections.Generic;

namespace WelviMex.Importing_and_Converting
{
    /// <summary>
    /// Called once the conversion has run, with the converter and its errors.
    /// </summary>
    public delegate void ProcessNotifications(EnrollmentToRegistrationClassificationConverter converter);

    /// <summary>
    /// Moves each company's ELLATRA enrolment number into its ELLATRA registration number where that
    /// is still blank, then records that the conversion has run. A company that can't be locked or
    /// saved is left as it is and counted in Errors.
    /// </summary>
    public class EnrollmentToRegistrationClassificationConverter
    {
        private readonly ProcessNotifications _onComplete;

        public List<string> Errors { get; private set; }

        public EnrollmentToRegistrationClassificationConverter(ProcessNotifications onComplete)
        {
            _onComplete = onComplete;
            Errors = new List<string>();
        }

        public void Run()
        {
            Errors.Clear();

            foreach (TCompany company in TCompany.GetList())
            {
                try
                {
                    if (string.IsNullOrEmpty(company.ELLATRAEnrolmentNumber) || !string.IsNullOrEmpty(company.ELLATRARegistrationNumber))
                    {
                        continue;
                    }

                    if (!company.Lock(false))
                    {
                        Errors.Add(string.Format("{0}: the company is locked", company.DisplayName));
                        continue;
                    }

                    company.ELLATRARegistrationNumber = company.ELLATRAEnrolmentNumber;
                    company.Update();
                }
                catch (Exception ex)
                {
                    Errors.Add(string.Format("{0}: {1}", company.DisplayName, ex.Message));
                }
            }

            Garrora.Settings.Certification.ELLATRA.EnrollmentToRegConversionRun = true;

            _onComplete?.Invoke(this);
        }
    }
}
