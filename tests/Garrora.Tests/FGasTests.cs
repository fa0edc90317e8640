/*
 * Tests of refrigerant cylinders, equipment logs, refrigerant systems and leak tests, each built
 * with Add, field settings and Update in the shared test database. Values worked out from saved
 * rows are checked with fixed numbers: actual charge from the initial charge plus logged additions
 * minus removals, and carbon tonnes from the system's refrigerant GWP and allocated amount. The
 * leak test case checks queue validation on a new container and on one reopened by its transaction
 * GUID.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.FGas;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class FGasTests
    {
        public FGasTests(NewDatabase db)
        {
        }

        [Fact]
        public void CylinderIsListedUntilItIsDeleted()
        {
            // The random suffix keeps the serial unique, so the list checks match only this
            // cylinder.
            string serial = "CYL-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            TCylinder cylinder = new TCylinder();
            cylinder.Add();
            cylinder.SerialNumber = serial;
            cylinder.SupplyDate = DateTime.Today;
            cylinder.CapacityKG = 9.5m;
            cylinder.CylinderType = TCylinder.eCylinderType.New;
            cylinder.Update();

            Assert.Contains(TCylinder.GetList(), o => o.SerialNumber == serial && o.CapacityKG == 9.5m);
            // Moved to a site and saved twice there, the cylinder has one history row.
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = "Cylinder Site " + serial;
            company.Customer = true;
            company.Update();
            // The company's first address grouping places the cylinder at that site.
            cylinder.SiteGroupingID = company.Addresses[0].Grouping;
            cylinder.Update();
            cylinder.CapacityKG = 12m;
            cylinder.Update();
            // Two saves at the same site produce one history row, not one per save.
            Assert.Single(TCylinderHistory.GetList(cylinder.ID));
            cylinder.Delete();
            Assert.DoesNotContain(TCylinder.GetList(), o => o.SerialNumber == serial);
            // The deleted cylinder must also be absent from the transfer destination list.
            Assert.DoesNotContain(FGasUtils.GetTransferDestinationCylinders(null, null, null), o => o.SerialNumber == serial);

            // A list reloads a refrigerant type row by its search ID.
            TRefrigerentType gas = new TRefrigerentType();
            gas.Add();
            gas.Description = "Gas " + serial;
            gas.Update();
            XRefirgerentType x = new XRefirgerentType();
            // The row is fetched by the type's search ID field, with only Description loaded.
            Assert.Equal(gas.Description, x.GetFromDB<XRefirgerentType>(new List<string> { "Description" }, x.GetSearchIDFieldName, gas.ID).Description);
        }

        [Fact]
        public void SavingALogSetsItsEquipmentsActualCharge()
        {
            TEquipment equipment = new TEquipment();
            equipment.Add();
            equipment.Description = "Chiller";
            equipment.InitialSystemCharge = 10m;
            equipment.Update();
            TFGas log = new TFGas();
            log.Add();
            log.EquipID = equipment.ID;
            log.Date = DateTime.Today;
            log.RefrigerantAdded = 2m;
            log.Update();

            // The initial charge of 10 plus the logged addition of 2 gives an actual charge of 12.
            Assert.Equal(12m, new TEquipment(equipment.ID, TBase.eReadOptions.Archived).ActualCharge);
            // A new, unsaved log counts its own removal on top of the saved ones.
            TFGas next = new TFGas();
            next.Add();
            next.EquipID = equipment.ID;
            next.RefrigerantRemoved = 1m;
            // The saved charge of 12 less this unsaved removal of 1 gives 11.
            Assert.Equal(11m, next.NewCharge);
        }

        [Fact]
        public void CarbonTonnesFollowTheNewRefrigerantTypeAfterTheOldOneWasRead()
        {
            TRefrigerentType low = new TRefrigerentType();
            low.Add();
            low.Description = "Low GWP";
            low.GWP = 1000m;
            low.Update();
            TRefrigerentType high = new TRefrigerentType();
            high.Add();
            high.Description = "High GWP";
            high.GWP = 2000m;
            high.Update();
            TRefrigerentSystem system = new TRefrigerentSystem();
            system.Add();
            system.Update();
            TRefrigerentAllocation charge = new TRefrigerentAllocation();
            charge.Add();
            charge.OriginTable = TRefrigerentSystem.DatabaseTableName;
            charge.OriginID = system.ID;
            charge.Amount = 10m;
            charge.Update();

            system = new TRefrigerentSystem(system.ID, TBase.eReadOptions.Archived);
            system.RefrigerentTypeID = low.ID;
            // The low GWP type is read first, so the next check shows the system does not keep
            // that value.
            Assert.Equal(1000m, system.GWP);
            system.RefrigerentTypeID = high.ID;
            // The allocated 10 at the high type's GWP of 2000 gives 20000, shown as 20 tonnes; the
            // low type would have given 10.
            Assert.Equal(20m, system.CarbonDioxideTonnes);
        }

        [Fact]
        public void LeakTestWithOnlyARemovalIsValidAndOneReopenedByItsGuidTakesAnAddition()
        {
            TRefrigerentSystem system = new TRefrigerentSystem();
            system.Add();
            system.Update();
            // With no GUID the container starts a new leak test for the system.
            LeakTestContainer test = new LeakTestContainer(null, system, new FGasTransactionProcessor(system));
            test.IncludeRemoval = true;
            test.Removal.DestinationID = 1;
            test.Removal.EngineerID = 1;
            test.Removal.Amount = 2m;
            // Any validation errors are joined into the failure message.
            Assert.True(test.IsValidForTransactionQueue(), string.Join(", ", test.ValidationErrors));
            // The reopened container loads the first test's transaction by its GUID.
            LeakTestContainer reopened = new LeakTestContainer(test.TransactionGUID, system, new FGasTransactionProcessor(system));
            reopened.IncludeAddition = true;
            // Turning on the addition with none of its fields set must make the reopened test
            // invalid.
            Assert.False(reopened.IsValidForTransactionQueue());
        }
    }
}
