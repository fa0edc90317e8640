/*
 * Picks which refrigerant cylinders an engineer may choose when adding gas to a system, removing
 * gas from it or moving gas between cylinders, and fills in the allocations that record those
 * movements. Each list starts from TCylinder.GetList and is narrowed in steps: cylinders with a
 * consignment note are dropped, mixed-gas or empty cylinders are not offered as sources, and an
 * engineer without the view-all privilege sees only cylinders on vehicles whose contact is that
 * engineer, plus site cylinders in the job's address grouping when a job is given. The
 * Settings.FGas flags RestrictRemovalToReclaimCylinders and AllowMixingNonReclaim widen or narrow
 * these choices. The extension class runs GetCylindersForTransaction again to filter a list the
 * caller already holds.
 */
using Garrora.Data;
using Garrora.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.FGas
{
    public class FGasUtils
    {

        /// <summary>
        /// Treats the object as a TRefrigerentSystem only when it is one. For any other object, or
        /// for null, the refrigerant type is null and the type filter in the main overload is
        /// skipped.
        /// </summary>
        public List<TCylinder> GetCylindersForTransaction(TRefrigerentAllocation.eTransactionType allocationType, IHasRefrigerentTransactions objectWithTransactions, int? engineerContactId, TJob viaJob, bool? engineerHasViewAllPriv)
        {
            TRefrigerentSystem system = objectWithTransactions as TRefrigerentSystem;
            return this.GetCylindersForTransaction(allocationType, system?.RefrigerentTypeID, engineerContactId, viaJob, engineerHasViewAllPriv);
        }

        /// <summary>
        /// Passes on only the job's location address grouping. A null job or address gives a null
        /// grouping, so an engineer's choice falls back to their own vehicle cylinders only.
        /// </summary>
        public List<TCylinder> GetCylindersForTransaction(TRefrigerentAllocation.eTransactionType allocationType, int? recipientRefrigerantTypeId, int? engineerContactId, TJob viaJob, bool? engineerHasViewAllPriv) 
            => this.GetCylindersForTransaction(allocationType, recipientRefrigerantTypeId, engineerContactId, viaJob?.LocationAddress?.Grouping, engineerHasViewAllPriv);

        /// <summary>
        /// Builds the list and then removes entries step by step, so later filters only see what
        /// earlier ones kept. A transaction type other than Addition or Removal starts from an
        /// empty list and returns it empty.
        /// </summary>
        public List<TCylinder> GetCylindersForTransaction(TRefrigerentAllocation.eTransactionType allocationType, int? recipientRefrigerantTypeId, int? engineerContactId, int? viaJobLocationAddressGrouping, bool? engineerHasViewAllPriv)
        {
            List<TCylinder> dropDownList = new List<TCylinder>();

            if (allocationType == TRefrigerentAllocation.eTransactionType.Addition)
            {
                // For an addition the cylinder is the source of the gas, so only cylinders with
                // calculated contents above zero are candidates.
                dropDownList = TCylinder.GetList().FindAll(o => o.ActualContentsCalculated > 0);
            }
            else if (allocationType == TRefrigerentAllocation.eTransactionType.Removal)
            {
                // For a removal the cylinder receives the gas, so candidates are chosen by
                // cylinder type instead of by contents.
                if (Settings.FGas.RestrictRemovalToReclaimCylinders)
                {
                    dropDownList = TCylinder.GetList(new List<TCylinder.eCylinderType>() { TCylinder.eCylinderType.Reclaimed });
                }
                else
                {
                    dropDownList = TCylinder.GetList(new List<TCylinder.eCylinderType>() { TCylinder.eCylinderType.Reclaimed, TCylinder.eCylinderType.Recycled, TCylinder.eCylinderType.New });
                }
            }
            

            // Applies to both directions: a cylinder tied to a consignment note is never offered.
            dropDownList.RemoveAll(o => o.ConsignmentNoteID > 0);

            if (allocationType == TRefrigerentAllocation.eTransactionType.Addition)
            {
                // Mixed-gas cylinders may receive gas but are never a source for adding gas to a
                // system.
                dropDownList.RemoveAll(o => o.MixedGasses);
            }

            // A null privilege flag counts as not having view-all, so the restriction applies. A
            // null engineer ID skips it entirely.
            if (engineerContactId.HasValue && engineerHasViewAllPriv != true)
            {
                if (viaJobLocationAddressGrouping != null)
                {
                    // Keeps a cylinder only if it is on a vehicle whose contact is the engineer,
                    // or on a site in the job's grouping. With grouping 7, a site cylinder in
                    // grouping 7 stays, a site cylinder in grouping 8 goes, and a cylinder on
                    // another engineer's vehicle goes.
                    dropDownList.RemoveAll(c => !((c.LocationType == TCylinder.eLocationType.VEHICLE && c.Vehicle?.ContactID == engineerContactId.Value)
                        || (c.LocationType == TCylinder.eLocationType.SITE && c.SiteGroupingID == viaJobLocationAddressGrouping)));
                }
                else
                {
                    // Without a job grouping, only cylinders on the engineer's own vehicle remain.
                    dropDownList.RemoveAll(c => c.LocationType != TCylinder.eLocationType.VEHICLE || c.Vehicle?.ContactID != engineerContactId.Value);
                }
            }

            if (recipientRefrigerantTypeId != null)
            {
                if (allocationType == TRefrigerentAllocation.eTransactionType.Removal)
                {
                    // On a removal a Reclaimed cylinder accepts any refrigerant type; other
                    // cylinders must already be set to the system's type.
                    dropDownList = dropDownList.FindAll(o => o.CylinderType == TCylinder.eCylinderType.Reclaimed || o.EffectiveDestinationRefrigerantType == recipientRefrigerantTypeId);
                }
                else
                {
                    // On an addition the source cylinder's refrigerant must match the system's
                    // type.
                    dropDownList = dropDownList.FindAll(o => o.EffectiveDestinationRefrigerantType == recipientRefrigerantTypeId);
                }
            }

            return dropDownList;
        }

        /// <summary>
        /// Points the allocation at the chosen cylinder and stamps the engineer. A null cylinder
        /// leaves the allocation untouched. The amount's sign follows the transaction type: 2.5
        /// stays 2.5 for an Addition and becomes -2.5 for any other type.
        /// </summary>
        public void ProcessAllocation(TRefrigerentAllocation allocation, int engineerId, decimal positiveAmount, TCylinder activeCylinder)
        {
            if (activeCylinder != null)
            {
                allocation.DestinationTable = TCylinder.DatabaseTableName;
                allocation.EngineerID = engineerId;

                if (allocation.TransactionType == TRefrigerentAllocation.eTransactionType.Addition)
                {
                    allocation.Amount = positiveAmount;
                }
                else
                {
                    allocation.Amount = -positiveAmount;
                }

                allocation.DestinationID = activeCylinder.ID;

                // A RecordNotFoundException raised while reading the origin, site or vehicle is
                // swallowed. Fields set before the failure keep their values, and the location is
                // simply left unset.
                try
                {
                    if (activeCylinder != null)
                    {
                        if (allocation.OriginObject is TRefrigerentSystem)
                        {
                            allocation.RefrigerentTypeID = ((TRefrigerentSystem)allocation.OriginObject).RefrigerentTypeID;
                        }

                        // Records where the cylinder sits. If it is neither a site cylinder with a
                        // site nor a vehicle cylinder with a vehicle, the location fields are left
                        // as they were.
                        if (activeCylinder.LocationType == TCylinder.eLocationType.SITE && activeCylinder.Site != null)
                        {
                            allocation.LocationID = activeCylinder.Site.ID;
                            allocation.LocationForeignTable = TAddress.DatabaseTableName;
                        }
                        else if (activeCylinder.LocationType == TCylinder.eLocationType.VEHICLE && activeCylinder.Vehicle != null)
                        {
                            allocation.LocationForeignTable = TVehicle.DatabaseTableName;
                            allocation.LocationID = activeCylinder.VehicleID;
                        }
                    }
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-null cylinder whose free space covers the amount. With free
        /// space 3.0, removing 3.0 passes and removing 3.5 fails.
        /// </summary>
        public bool CheckRemovalCylinderIsValid(TCylinder cylinder, decimal removalAmountPositive)
        {
            if (cylinder != null)
            {
                if (cylinder.ActualFreeSpace < removalAmountPositive)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the processor for a new Addition allocation and marks it as a dated correction with
        /// the given reason. If the processor returns null, null is passed back unchanged.
        /// </summary>
        public TRefrigerentAllocation GetCorrectionAllocation(IHasRefrigerentTransactions objectWithTransactions, FGasTransactionProcessor fGasProcessor, TRefrigerentAllocation.eCorrectionReason reason, int jobID = 0)
        {
            TRefrigerentAllocation allocation = fGasProcessor.CreateNewAllocation2(TRefrigerentAllocation.eTransactionType.Addition, null, true, jobID);

            if (allocation != null)
            {
                if (objectWithTransactions is TRefrigerentSystem)
                {
                    allocation.RefrigerentTypeID = ((TRefrigerentSystem)objectWithTransactions).RefrigerentTypeID;
                }

                allocation.TransactionGroupingType = TRefrigerentAllocation.eTransactionGroupingType.Correction;
                allocation.AllocationDate = DateTime.Now;
                allocation.CorrectionReason = reason;

                // Atmosphere and InputError corrections are turned into removals. Every other
                // reason stays an addition.
                if (reason == TRefrigerentAllocation.eCorrectionReason.Atmosphere || reason == TRefrigerentAllocation.eCorrectionReason.InputError)
                {
                    allocation.TransactionType = TRefrigerentAllocation.eTransactionType.Removal;
                }
            }

            return allocation;
        }

        /// <summary>
        /// A source needs no consignment note, no mixed gases and positive contents. For example,
        /// note 0, unmixed and 1.2 in stock passes.
        /// </summary>
        public static bool CylinderIsAppropriateSourceCylinder(TCylinder c) => c.ConsignmentNoteID <= 0 && !c.MixedGasses && c.ActualContentsCalculated > 0;

        /// <summary>
        /// Offers transfer sources. Unlike the transaction list, a restricted engineer gets no site
        /// cylinders here, even for a job.
        /// </summary>
        public static List<TCylinder> GetTransferSourceCylinders(int? engineerContactId, bool? engineerHasViewAllPriv)
        {
            var cylinders = TCylinder.GetList();
            cylinders = cylinders.FindAll(o => CylinderIsAppropriateSourceCylinder(o));
            
            if (engineerContactId != null && engineerHasViewAllPriv != true)
            {
                cylinders.RemoveAll(c => c.LocationType != TCylinder.eLocationType.VEHICLE || c.Vehicle?.ContactID != engineerContactId.Value);
            }

            return cylinders;
        }

        public static List<TCylinder> GetTransferDestinationCylinders(TCylinder sourceCylinder, int? engineerContactId, bool? engineerHasViewAllPriv)
        {
            // Every candidate destination is New, Reclaimed or Recycled.
            var cyls = TCylinder.GetList(new List<TCylinder.eCylinderType>() { TCylinder.eCylinderType.New, TCylinder.eCylinderType.Reclaimed, TCylinder.eCylinderType.Recycled });

            if (sourceCylinder != null && !Settings.FGas.AllowMixingNonReclaim)
            {
                if (sourceCylinder.EffectiveSourceRefrigerantType != null)
                {
                    // When non-reclaim mixing is off, drops non-Reclaimed destinations already set
                    // to a different refrigerant. With a source of type 5, a Reclaimed cylinder
                    // set to 9 stays, a Recycled one set to 9 goes, and one with no destination
                    // type stays.
                    cyls.RemoveAll(o => o.CylinderType != TCylinder.eCylinderType.Reclaimed && o.EffectiveDestinationRefrigerantType != null && o.EffectiveDestinationRefrigerantType.Value != sourceCylinder.EffectiveSourceRefrigerantType.Value);
                }
            }

            cyls.RemoveAll(o => o.ConsignmentNoteID > 0);

            if (sourceCylinder != null)
            {
                // Stops a cylinder from being offered as its own destination.
                cyls.RemoveAll(o => o.ID == sourceCylinder.ID);
            }

            if (engineerContactId != null && engineerHasViewAllPriv != true)
            {
                cyls.RemoveAll(c => (c.LocationType != TCylinder.eLocationType.VEHICLE || c.Vehicle?.ContactID != engineerContactId.Value));
            }

            return cyls;
        }

        /// <summary>
        /// When non-reclaim mixing is off and the cylinder holds mixed gases, narrows the type
        /// options to Reclaimed and the cylinder's current type. The options are matched on Item1
        /// as the integer type value. The caller's list is changed in place and returned as the
        /// same list.
        /// </summary>
        public static List<Tuple<int, string>> GetCoercedCylinderTypes(List<Tuple<int, string>> types, TCylinder cylinder)
        {
            if (!Settings.FGas.AllowMixingNonReclaim)
            {
                if (cylinder?.MixedGasses ?? false)
                {
                    types.RemoveAll(t => !new[] { (int)TCylinder.eCylinderType.Reclaimed, (int)cylinder.CylinderType }.Contains(t.Item1));
                }
            }

            return types;
        }

        /// <summary>
        /// Counts a cylinder as in use when its consignment note ID is zero, negative or null.
        /// </summary>
        public static List<string> GetUsedCylinderSerialNumbers() => Sql.ExecuteSQLGetStringList("SELECT SerialNumber FROM Cylinder WHERE (ConsignmentNoteID <= 0 OR ConsignmentNoteID IS NULL)");
    }

    public static class FGasCylinderListExtensions
    {
        /// <summary>
        /// The cylinders of the list that a leak test on the system may add from or remove into,
        /// by the rules of FGasUtils.GetCylindersForTransaction for the user's contact.
        /// </summary>
        public static List<TCylinder> FilterAvailableForLeakTest(this List<TCylinder> cylinders, TRefrigerentSystem system, TUser user, TJob viaJob, TRefrigerentAllocation.eTransactionType allocationType, bool? engineerHasViewAllPriv)
        {
            // A null user gives a null contact ID, which turns off the engineer restriction in the
            // shared filter.
            int? engineerContactId = user == null ? (int?)null : Garrora.Utils.GetContactIDFromUser(user);
            // Matches by ID rather than by reference, so cylinders loaded separately still match.
            // The result keeps the input list's order.
            HashSet<int> available = new HashSet<int>(new FGasUtils().GetCylindersForTransaction(allocationType, system, engineerContactId, viaJob, engineerHasViewAllPriv).Select(o => o.ID));
            return cylinders.FindAll(o => available.Contains(o.ID));
        }
    }
}
