using System;
using System.Collections;
using System.Data.Common;

namespace Garrora.Data
{
    /// <summary>Easily access and query data held in the VehicleRecord table in the database.</summary>
    public partial class TVehicleRecord
    {
        /// <summary>
        /// Deleting archives the row instead of removing it, so archived records remain readable
        /// with the Archived option.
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
                // Column names must match the VehicleRecord table exactly.
                updates.Add(new columnInfo("VehicleID", VehicleID));
                updates.Add(new columnInfo("RecordDate", RecordDate));
                updates.Add(new columnInfo("ActionTypeClassificationID", ActionTypeClassificationID));
                updates.Add(new columnInfo("ActionDate", ActionDate));
                updates.Add(new columnInfo("Done", Done));
                updates.Add(new columnInfo("Mileage", Mileage));


                // --- Update or Insert the Vehicle Record so we get back a new ID if it was a new row being added to the database.
                //     Note: DoUpdate() causes the object's VersionNumber to be incremented, that's why we had to pickup its value
                //           and pass it in to DoUpdate() a value with update-ready incremented value.

                this.ID = DoUpdate(updates, ref updateVersion, isDraft);

                // --- Apply the db determined Version Number to the object so it retains the last VersionNumber in the database.
                this.VersionNumber = updateVersion;
            }

        }

        /// <summary>
        /// Load the specific fields of this object from the supplied data reader. Should only be called from TVehicleRecord.LoadData().
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // AssignValue receives the current field, presumably as the fallback for a null
                // column.
                _VehicleID = AssignValue(_VehicleID, dr["VehicleID"]);
                _RecordDate = AssignValue(_RecordDate, dr["RecordDate"]);
                _ActionTypeClassificationID = AssignValue(_ActionTypeClassificationID, dr["ActionTypeClassificationID"]);
                _ActionDate = AssignValue(_ActionDate, dr["ActionDate"]);
                _Done = AssignValue(_Done, dr["Done"]);
                _Mileage = AssignValue(_Mileage, dr["Mileage"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
