/*
 * Tests of CSV imports of companies and sites, of a PAT results row import, and of two conversions
 * that read legacy tables. CSV input is written to temporary files by the Csv helper, whose first
 * line is the header. Each import runs Init with its options, then Import with the file, then
 * either Save or Cancel; warnings are read between Import and Save. The legacy tests create their
 * source tables in the test database itself and point the conversion at that same database.
 */
using System;
using System.IO;
using System.Threading;
using Garrora.CertificateBuilder.Shared.Network;
using Garrora.CSV;
using Garrora.Data;
using Garrora.Data.ELLATRAObjects;
using Garrora.Data_Migration___Conversion.Certification;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class CsvImportTests
    {
        public CsvImportTests(NewDatabase db)
        {
        }

        /// <summary>
        /// Writes each argument as one line of a new temporary file named from a GUID and returns
        /// its path.
        /// </summary>
        private static string Csv(params string[] lines)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void CustomersAndTheirSitesAreImportedAndARowForAnUnknownCustomerIsWarned()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            TCompanyImport companies = new TCompanyImport();
            companies.Init(new ImportOptions(false, false, "Company Name", false, "Company Name"));
            // The "(Main Address)" columns fill the company's main address, which the checks below
            // read back.
            companies.Import(Csv("Company Name,Customer Account Code,Customer,(Main Address)Line1,(Main Address)Tel",
                "Kiln " + tag + ",K" + tag + ",yes,1 Kiln Row,01632 960123"), CancellationToken.None);
            // The company is looked up by name only after Save.
            companies.Save(CancellationToken.None);

            int companyID = TCompany.GetIDForCompanyName("Kiln " + tag);
            Assert.True(companyID > 0);
            TCompany company = new TCompany(companyID, TBase.eReadOptions.Active);
            Assert.Equal("K" + tag, company.CustomerAccountCode);
            Assert.True(company.Customer);
            Assert.Equal("01632 960123", company.MainAddress.Telephone);
            // The main address columns filled the company's existing address instead of adding a
            // second.
            Assert.Single(company.Addresses);

            // The same company imported again and then cancelled must leave its one address as it
            // was.
            TCompanyImport cancelled = new TCompanyImport();
            cancelled.Init(new ImportOptions(false, true, "Company Name", false, "Company Name"));
            cancelled.Import(Csv("Company Name,Customer", "Kiln " + tag + ",yes"), CancellationToken.None);
            cancelled.Cancel();
            Assert.Single(new TCompany(companyID, TBase.eReadOptions.Active).Addresses);

            TAddressImport sites = new TAddressImport();
            sites.Init(new ImportOptions(false, false, "Site Reference", false, "Company Name"));
            sites.Import(Csv("Customer,Site Reference,Site Description,Line1,Postcode",
                "Kiln " + tag + ",S1,Yard,1 Mill Lane,AB1 2CD",
                "Nobody " + tag + ",S2,Shed,2 Mill Lane,AB1 3CD"), CancellationToken.None);
            // The unknown customer is reported as a warning during Import, before any Save.
            Assert.Contains(sites.ImportWarnings, o => o.Warning.StartsWith("Could not find company Nobody " + tag));
            sites.Save(CancellationToken.None);

            TAddress site = new TAddress(TAddress.GetIDForReferenceWithCompany("S1", companyID), TBase.eReadOptions.Active);
            Assert.Equal("1 Mill Lane", site.Line1);
            Assert.Equal("Yard", site.Description);
            // Saving does not create a company for the unknown customer row.
            Assert.Equal(0, TCompany.GetIDForCompanyName("Nobody " + tag));

            // A PAT results row with a trailing comma (one field more than the header) is read.
            WelviMex.CSV.GarroraListRowImport patRows = new WelviMex.CSV.GarroraListRowImport();
            patRows.Import(Csv("AssetNumber,Description", "A1,Kettle,"),
                CsvImportCertificateTypeHelper.GetCertificateType("PATTable_Type"), CancellationToken.None);
            // The extra trailing field is dropped and Description is still read by its header
            // column.
            Assert.Equal("Kettle", patRows.ImportItems[0].GetPropertyValue("Description"));
            // The PAT import is cancelled because the test only reads its items.
            patRows.Cancel();
        }

        [Fact]
        public void ANewMainSiteTakesOverTheStoredMainAddressOnlyWhenTheImportIsSaved()
        {
            string name = "Forge " + Guid.NewGuid().ToString("N").Substring(0, 6);
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = name;
            company.Update();
            // The grouping of the current main address is kept to compare after the cancelled
            // import.
            int mainGrouping = new TCompany(company.ID, TBase.eReadOptions.Active).MainAddress.Grouping;
            string csv = Csv("Customer,Site Reference,Site Description,Line1,Main Address", name + ",F1,Yard,1 Forge Lane,yes");

            TAddressImport cancelled = new TAddressImport();
            cancelled.Init(new ImportOptions(false, false, "Site Reference", false, "Company Name"));
            cancelled.Import(csv, CancellationToken.None);
            cancelled.Cancel();
            // The null-conditional read makes a company left with no main address fail the
            // comparison instead of throwing.
            Assert.Equal(mainGrouping, new TCompany(company.ID, TBase.eReadOptions.Active).MainAddress?.Grouping);

            TAddressImport saved = new TAddressImport();
            saved.Init(new ImportOptions(false, false, "Site Reference", false, "Company Name"));
            saved.Import(csv, CancellationToken.None);
            saved.Save(CancellationToken.None);
            // After Save, exactly one address is the main one, and it is the imported F1 site.
            Assert.Equal("F1", Assert.Single(new TCompany(company.ID, TBase.eReadOptions.Active).Addresses, o => o.MainAddress).Reference);
        }

        [Fact]
        public void EcnCertificatesAreReadFromALegacyCertificateTableByItsCertType()
        {
            // The two rows differ in CertType, and Assert.Single below shows only one of them is
            // read as an ECN certificate.
            Sql.Execute("create table [CertificateMain] ([ID] int, [CertNo] nvarchar(20), [Title] nvarchar(50), [CertDate] datetime, [LocationOfWorkDone] nvarchar(50), [PostCodeOfWorkDone] nvarchar(10), [CertType] int)");
            Sql.Execute("insert into [CertificateMain] values (1, '123', 'Shop', null, 'High Street', 'AB1 2CD', 117)");
            Sql.Execute("insert into [CertificateMain] values (2, '124', 'Office', null, 'Low Street', 'AB1 3CD', 100)");

            TDbConfig config = TContext.Current.DbConfig;
            // The source connection reuses the current configuration, so the conversion reads the
            // table just created in the test database.
            SQLConnectionSpec source = new SQLConnectionSpec(false) { UseLoginInformation = true, UserName = config.User, Password = config.Password, FilePathOrServer = config.Server, Database = config.DbName };
            ECNCertificates ecn = Assert.Single(ELLATRAConversionPropertyBase.GetData<ECNCertificates>(source));
            // The reference is built from the row's CertNo of 123.
            Assert.Equal("ECN5/123", ecn.CertificateReference);
        }

        [Fact]
        public void YearlyInvoiceSchedulesOfTheFourthAndLastWeekdayOfAMonthKeepTheirOccurrence()
        {
            Sql.Execute("create table [InvSchedule] ([ID] int, [Indefinitely] bit, [FrequencyType] int, [FrequencyPeriod] int, [StartDate] datetime, [EndDate] datetime, [InvTemplateID] int, [CustID] int)");
            // Day 25 of a 31-day month is the fourth of its weekday (4, 11, 18, 25) and also the
            // last, since day 32 is past the month's end; it must still be stored as fourth.
            Sql.Execute("insert into [InvSchedule] values (1, 1, 4, 1, '2031-03-25', '2035-03-25', 0, 0)");
            // Day 31 is the fifth of its weekday (3, 10, 17, 24, 31), so only "last" describes it.
            Sql.Execute("insert into [InvSchedule] values (2, 1, 4, 1, '2031-03-31', '2035-03-31', 0, 0)");

            // The same connection name serves as both source and target, so the legacy table and
            // the new RecurringItem rows share one database.
            new Conversion(NewDatabase.ConnectionName, NewDatabase.ConnectionName).ImportInvoiceSchedule();
            Assert.Equal("fourth", Sql.ExecuteSQLGetFirstValueS("select RecurringYearlyOccurrence from RecurringItem where v3Table = 'InvSchedule' and v3ID = 1"));
            Assert.Equal("last", Sql.ExecuteSQLGetFirstValueS("select RecurringYearlyOccurrence from RecurringItem where v3Table = 'InvSchedule' and v3ID = 2"));
        }
    }
}
