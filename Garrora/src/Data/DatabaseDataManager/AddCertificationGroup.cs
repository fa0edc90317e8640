using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    /// <summary>
    /// Moves every user whose GroupID is zero or negative into the "Certification" group. It also
    /// runs on new databases, so their first users end up in that group.
    /// </summary>
    public class AddCertificationGroup : DataVersionChange
    {
        public override string ChangeHash { get { return "db119d44-7230-4a8e-a9cc-1af4c2c1e4f2"; } }
        public override string FriendlyDescription { get { return "Adding Certification Group to all users"; } }
        public override bool RunAgainstNewDatabases { get { return true; } }

        public override DataVersionChangeRunResult Run()
        {
            // Add the 'Certifcation' group if not already existing.
            TGroup certGroup = new TGroup("Certification", "Certification Group", true, false);

            // Find all users in the 'Default' group (that's where new accounts generallya pear) and set them to being 'Certification'
            foreach(TUser u in TUser.GetList())
            {
                // Only zero and negative group IDs are moved. Users already in a positive group
                // keep it.
                if(u.GroupID == 0 || u.GroupID < 0)
                {
                    // These three switches make each Update a plain row write, without the extra
                    // processing and object locking a normal save does.
                    u.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    u.AvoidDoingAdditionalProcessingInUpdateSpecific = true;
                    u.UseLockingForThisObject = false;
                    u.GroupID = certGroup.ID;
                    u.Update();
                }
            }

            return new DataVersionChangeRunResult() { Message = "Done", Result = eResult.OK };
        }
    }
}
