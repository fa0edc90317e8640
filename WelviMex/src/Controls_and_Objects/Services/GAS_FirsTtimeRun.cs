using Garrora.Data;

namespace WelviMex.Controls_and_Objects.Services
{
    /// <summary>
    /// The first-run set-up of the gas product: the Gas Safe qualification the owner company's
    /// registration number is kept on, and cloud certificate numbering once registered.
    /// </summary>
    public class GAS_FirsTtimeRun
    {
        /// <summary>
        /// Creates the Gas Safe qualification and the owner company's item of it, and points the
        /// Gas Safe settings at them (the item holds the registration number).
        /// </summary>
        public void CreateQualifications()
        {
            TQualification qualification;
            if (Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer_Parent > 0)
            {
                qualification = new TQualification(Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer_Parent, TBase.DefaultReadOption);
            }
            else
            {
                qualification = new TQualification { Title = "Gas Safe Register", Reference = "Gas Safe" };
                qualification.Update();
                Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer_Parent = qualification.ID;
            }

            if (Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer <= 0)
            {
                TQualificationItem item = new TQualificationItem
                {
                    QualificationID = qualification.ID,
                    ForeignTable = TCompany.DatabaseTableName,
                    ForeignID = TOwnerCompany.GetID()
                };
                item.Update();
                Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer = item.ID;
            }
        }

        /// <summary>
        /// Certificate numbers come from the cloud number service from now on.
        /// </summary>
        public void TurnOnCloudNumbering()
        {
            Garrora.Settings.Certification.ELLATRA.CloudNumberingSetupFromFeature = true;
        }
    }
}
