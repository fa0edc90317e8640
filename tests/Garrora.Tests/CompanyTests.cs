/*
 * Exercises company, contact, address and linked records against the shared test database. Each
 * test creates rows with Add and Update, then reads them back through a fresh constructor, a list
 * or a view, and asserts on what was stored. Classes in the "Database" collection share one
 * fixture and never run in parallel with each other. Names that must be found in lists carry a
 * random six-character suffix, so a match can only be the row this run made.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Data.Views;
using Garrora.Data.X;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class CompanyTests
    {
        public CompanyTests(NewDatabase db)
        {
        }

        [Fact]
        public void CustomerIsAddedReadChangedListedAndDeleted()
        {
            // Six hex characters from a new GUID make the name unique to this run, so the list and
            // view checks below can only match this company.
            string name = "Kettle Works " + Guid.NewGuid().ToString("N").Substring(0, 6);
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = name;
            company.Customer = true;
            // Addresses[0] is used straight after Add, so a new company already comes with one
            // address to fill in.
            company.Addresses[0].EmailAddress = "office@kettle.example";
            company.Addresses[0].Mobile = "07700 900001";
            company.MiscVATCode = 7;
            company.Update();
            // A positive ID after Update shows that the row was inserted.
            Assert.True(company.ID > 0);
            // The customer name list holds the new company right after its first save.
            Assert.Contains(VCompany.VCompanyCache_Customer_NameOnly, o => o.ID == company.ID);

            // The company is rebuilt from its ID with eReadOptions.Active, so the checks compare
            // against the stored row rather than the object in memory.
            TCompany read = new TCompany(company.ID, TBase.eReadOptions.Active);
            Assert.Equal(name, read.CompanyName);
            Assert.True(read.Customer);
            // XBase.GetItem reads only the MiscVATCode column for this ID.
            Assert.Equal(7, XBase.GetItem<XCompany>(new List<string> { "MiscVATCode" }, company.ID).MiscVATCode);

            // A currency ID with no row gives the stored default currency, as an unset one does.
            company.CurrencyID = 0;
            int defaultCurrencyID = company.Currency.ID;
            // int.MaxValue is used as an ID that no currency row will have.
            company.CurrencyID = int.MaxValue;
            Assert.Equal(defaultCurrencyID, company.Currency.ID);

            // The change goes through the second instance, so the list and view must show what a
            // different object saved.
            read.CompanyName = name + " Ltd";
            read.Addresses[0].Mobile = "07700 900002";
            read.Update();
            Assert.Contains(TCompany.GetList(), o => o.ID == company.ID && o.CompanyName == name + " Ltd");
            // The second read of the customer list fetches only the rows changed since the first.
            Assert.Contains(VCompany.VCompanyCache_Customer_NameOnly, o => o.ID == company.ID && o.CompanyName == name + " Ltd");
            // Only the mobile changed on the second save, so this also checks that the email from
            // the first save was kept.
            TAddress address = new TCompany(company.ID, TBase.eReadOptions.Active).Addresses[0];
            Assert.Equal("07700 900002", address.Mobile);
            Assert.Equal("office@kettle.example", address.EmailAddress);

            // A site saved on its own with the company's ID is stored against the company.
            TAddress site = new TAddress();
            site.Add();
            site.CompanyID = company.ID;
            site.Line1 = "2 Kettle Yard";
            site.Update();
            // A fresh read lists the separately saved site among the company's addresses.
            Assert.Contains(new TCompany(company.ID, TBase.eReadOptions.Active).Addresses, o => o.ID == site.ID);

            // Deleting through the read copy removes the company from TCompany.GetList.
            read.Delete();
            Assert.DoesNotContain(TCompany.GetList(), o => o.ID == company.ID);
        }

        [Fact]
        public void EuroRateIsZeroWhenTheRateFeedCannotBeReached()
        {
            // Nothing answers at the proxy, as when the machine is offline.
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // Port 1 on the loopback address has nothing listening, so any request sent through
            // the default proxy fails to connect.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:1/");
            try
            {
                // EuroRate comes back as 0 instead of throwing when the feed cannot be fetched.
                Assert.Equal(0m, new LatestCurrencyRates().EuroRate);
            }
            finally
            {
                // The default proxy is process-wide, so it is put back even when the assert fails.
                System.Net.WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void CompanyLinkOfANewEngineerIsSavedWithIt()
        {
            TCompany company = new TCompany();
            company.Add();
            company.Update();
            TContact engineer = new TContact();
            engineer.Add();
            // The link is added before the new engineer has ever been saved, so the one Update
            // must store both.
            engineer.AddCompanyLink(company);
            engineer.Update();
            Assert.Contains(new TContact(engineer.ID, TBase.eReadOptions.Active).EngineerLinks, o => o.CompanyID == company.ID);
        }

        [Fact]
        public void ReloadedIncidentReadsItsNewLeadEngineer()
        {
            TContact first = new TContact();
            first.Add();
            first.Update();
            TContact second = new TContact();
            second.Add();
            second.Update();
            TServiceIncident incident = new TServiceIncident();
            incident.Add();
            incident.LeadEngineerID = first.ID;
            incident.Update();
            Assert.Equal(first.ID, incident.LeadEngineer.ID);

            // The lead engineer is changed in the table directly, behind the object, after
            // LeadEngineer has already been read once.
            Sql.ExecuteSQL(Sql.Format("update {0} set LeadEngineerID = {1} where ID = {2}", TServiceIncident.DatabaseTableName, second.ID, incident.ID));
            // After Reload, LeadEngineer must follow the new ID, not keep returning the first
            // contact.
            incident.Reload();
            Assert.Equal(second.ID, incident.LeadEngineer.ID);
        }

        [Fact]
        public void JobSettingSetOnANewUserIsSavedWithIt()
        {
            TContact engineer = new TContact();
            engineer.Add();
            engineer.HasUser = true;
            engineer.GarroraJobsRequiresSignature = true;
            engineer.Update();
            // The value is read back for the user of the new contact; false is the default when
            // nothing is stored, so true proves the save.
            Assert.True(TUserSetting.Read("CLIKJOBS", "Garrora.Data.TJob::RequiresSignature", false, engineer.User.ID));
        }

        [Fact]
        public void ClassificationTextMatchingNoChildClearsTheSelection()
        {
            // The root is created with parent 0 and a random name, and is made a single-choice
            // classification before the child is added.
            TClassification root = new TClassification(0, "Sector " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
            root.ClassificationType = eClassificationType.Single;
            root.Update();
            TClassification child = new TClassification(root.ID, "Retail", true);
            TClassificationLink link = new TClassificationLink();
            link.SetInitialClassificationID(child.ID);
            Assert.Equal("Retail", link.AsText);

            // Empty text matches no child, and the selection falls back to the root's ID instead
            // of keeping the child.
            link.AsText = "";
            Assert.Equal(root.ID, link.ClassificationID);
        }

        [Fact]
        public void RateLinkIsFoundByItsRate()
        {
            TCompany company = new TCompany();
            company.Add();
            company.Update();
            TRate rate = new TRate();
            rate.Add();
            rate.Update();
            TRateLink link = new TRateLink();
            link.Add();
            link.ForeignID = company.ID;
            link.ForeignTable = TCompany.DatabaseTableName;
            link.ChargeOutRateID = rate.ID;
            link.Update();
            // The three-argument constructor finds the link by foreign ID, foreign table and rate
            // ID, and returns the one just saved.
            Assert.Equal(link.ID, new TRateLink(company.ID, TCompany.DatabaseTableName, rate.ID).ID);
        }

        [Fact]
        public void ClearedConsignmentNoteCompanyStaysCleared()
        {
            TCompany company = new TCompany();
            company.Add();
            company.Update();
            TConsignmentNote note = new TConsignmentNote();
            note.Add();
            note.RemovedFromCompany = company;
            // Setting the company back to null must also reset the stored ID to 0, not leave the
            // earlier company's ID behind.
            note.RemovedFromCompany = null;
            Assert.Null(note.RemovedFromCompany);
            Assert.Equal(0, note.RemovedFromCompanyID);
        }

        [Fact]
        public void NewContactListsNoCompaniesAndKeepsItsGasSafeNumber()
        {
            // GasSafeQualificationIDPointer_Parent is a static setting, so it is set before the
            // contact is created.
            Settings.Certification.Common.GasSafeQualificationIDPointer_Parent = 1;
            TContact engineer = new TContact();
            // A contact started with Add(false) has no company links, so Companies is empty.
            engineer.Add(false);
            Assert.Empty(engineer.Companies);
            engineer.GasSafeRegistration = "123456";
            engineer.Update();
            // A fresh read returns the registration number that was saved.
            Assert.Equal("123456", new TContact(engineer.ID, TBase.eReadOptions.Active).GasSafeRegistration);
        }
    }
}
