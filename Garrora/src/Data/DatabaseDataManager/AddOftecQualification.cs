/*
 * Seeds, once per database, a supplier company, a qualification regulation, a qualification that
 * references both, and a qualification item linking that qualification to the owner company. It
 * then stores the new IDs in the certification settings. The value -1 in OftecCompanyIDPointer
 * gates the whole block. That pointer is set right after the company is saved, so a later run
 * skips every step even if a later step threw.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class AddOftecQualification : DataVersionChange
    {
        public override string ChangeHash { get { return "55ac0809-2603-4f0c-b3bb-ad638b61812f"; } }
        public override string FriendlyDescription { get { return "Adding OFTEC qualification data."; } }
        public override bool RunAgainstNewDatabases { get { return true; } }

        public override DataVersionChangeRunResult Run()
        {
            if (Settings.Certification.Common.OftecCompanyIDPointer == -1)
            {
                // 1) Create a supplier (OFTEC)
                TCompany oftecCompany = new TCompany() { Supplier = true, CompanyName = "OFTEC" };
                // Add runs before the address fields are filled, and Update then saves them. The
                // ID assigned here feeds the pointer setting and both company references on the
                // qualification.
                oftecCompany.Add();
                oftecCompany.MainAddress.URL = "https://www.oftec.co.uk";
                oftecCompany.MainAddress.EmailAddress = "enquiries@oftec.org";
                oftecCompany.Update();
                Settings.Certification.Common.OftecCompanyIDPointer = oftecCompany.ID;

                // 2) Create a regulation (OFTEC)
                TQualificationRegulation oftecRegulation = new TQualificationRegulation() { Description = "OFTEC", URL = "https://www.oftec.co.uk" };
                oftecRegulation.Add();
                oftecRegulation.Update();

                // 3) Create a Qualification (accredited by us, given by oftec)
                TQualification oftecQualification = new TQualification() { RegulationID = oftecRegulation.ID, TrainingCompanyID = oftecCompany.ID, AccreditngCompanyID = oftecCompany.ID };
                oftecQualification.Add();
                oftecQualification.Update();

                // 4) Create an item on our own company for that qualification
                TQualificationItem accreditedQualification = new TQualificationItem() { ForeignTable = TCompany.DatabaseTableName, ForeignID = new TOwnerCompany().ID, QualificationID = oftecQualification.ID };
                accreditedQualification.Add();
                accreditedQualification.Update();

                // 5) write down the IDs for the qualification and the item
                Settings.Certification.Common.OftecQualificationIDPointer_Qualification = oftecQualification.ID;
                Settings.Certification.Common.OftecQualificationIDPointer_Item = accreditedQualification.ID;
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
