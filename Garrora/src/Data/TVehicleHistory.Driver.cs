using System;
using System.Collections;
using System.Data.Common;

namespace Garrora.Data
{
    /// <summary>Easily access and query data held in the VehicleHistory table in the database.</summary>
    public partial class TVehicleHistory
    {
        /// <summary>
        /// History rows are archived, keeping past driver assignments in the table.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            // Archiving preserves the row and just hides it within the program.
            return eDeleteMethod.Archive;
        }

        /// <summary>Update the current object specific fields and fill in the Version Numbers.</summary>
        protected override void UpdateSpecific(bool isDraft, Int32 previousID)
        {
            ArrayList updates = new ArrayList();

            // --- Pickup a local Version variable to update the object's VersionNumber in the event of an update.
            int updateVersion = this.VersionNumber;

            // --- Check if there is a change that requires an update
            if (this.SomethingChanged | isDraft)
            {
                updates.Add(new columnInfo("VehicleID", VehicleID));
                updates.Add(new columnInfo("ContactID", ContactID));
                // A null DateOfChange is passed through as is.
                updates.Add(new columnInfo("DateOfChange", DateOfChange));

                // --- Update or Insert the Vehicle History row so we get back a new ID if it was a new row being added to the database.
                //     Note: DoUpdate() causes the object's VersionNumber to be incremented, that's why we had to pickup its value
                //           and pass it in to DoUpdate() a value with update-ready incremented value.

                this.ID = DoUpdate(updates, ref updateVersion, isDraft);

                // --- Apply the db determined Version Number to the object so it retains the last VersionNumber in the database.
                this.VersionNumber = updateVersion;
            }

        }

        /// <summary>
        /// Load the specific fields of this object from the supplied data reader. Should only be called from TVehicleHistory.LoadData().
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _VehicleID = AssignValue(_VehicleID, dr["VehicleID"]);
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                // The nullable overload keeps a database null as null instead of a default date.
                _DateOfChange = AssignValue(_DateOfChange, dr["DateOfChange"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
