/*
 * Checks sales order and invoice creation from quotes and projects, and the quote's lookup
 * properties. The mileage tests turn on the setting that sets item quantity to hours, build one
 * Time item with 30 miles at 0.45, and expect a MILEAGE line of 30 × 0.45 = 13.5. They turn the
 * setting back off before the assertions. The last two tests check that the responsible user, the
 * status text and the category text follow a changed ID.
 */
using System.Collections.Generic;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class QuoteTests
    {
        public QuoteTests(NewDatabase db)
        {
        }

        [Fact]
        public void SalesOrderMileageLineIsTheMilesAtTheMileageRate()
        {
            Settings.Quotes.SOCreation.SetSOItemQtytoHrs = true;
            TQuote quote = new TQuote();
            quote.Add();
            TQuoteItem item = new TQuoteItem();
            quote.AddItem(item, eItemType.Time);
            item.Mileage = 30;
            item.MileageChargeOutRate_Rate = 0.45m;
            quote.Update();

            // The seperately grouping makes a sales order from the quote's items; the four flags
            // are all off.
            TSalesOrder so = quote.CreateSO(TQuote.eCreateSOGrouping.seperately, false, false, false, false);
            Settings.Quotes.SOCreation.SetSOItemQtytoHrs = false;
            // Find returns null when there is no MILEAGE line, so a missing line fails the test
            // with an exception rather than an inequality.
            Assert.Equal(13.5m, so.Items.Find(o => o.PartRef == "MILEAGE").Total);
        }

        [Fact]
        public void EstimateSalesOrderAndInvoiceMileageLinesAreTheMilesAtTheMileageRate()
        {
            Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs = true;
            TAddress address = new TAddress();
            // The project is given an address that has already been saved before it creates any
            // documents.
            address.Add_WithoutSiteRef(true);
            address.Line1 = "1 High Street";
            address.Update();
            TProject project = new TProject();
            project.Add();
            project.Address = address;
            TJobCostingItem item = new TJobCostingItem();
            project.AddEstimateItem(item, eItemType.Time);
            item.Mileage = 30;
            item.MileageChargeOutRate_Rate = 0.45m;
            project.Update();

            // The same one-item list feeds both the sales order and the invoice, so each should
            // carry its own 13.5 mileage line.
            List<TJobCostingItem> items = new List<TJobCostingItem> { item };
            TSalesOrder so = project.CreateSalesOrder(items, TProject.eCreateInvoiceGrouping.seperately, false, false);
            TInvoice inv = project.CreateInvoice(items, TProject.eCreateInvoiceGrouping.seperately, false, false);
            Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs = false;
            Assert.Equal(13.5m, so.Items.Find(o => o.PartRef == "MILEAGE").Total);
            Assert.Equal(13.5m, inv.Items.Find(o => o.PartRef == "MILEAGE").Total);
        }

        [Fact]
        public void ResponsibleUserChangedToAMissingStaffRecordIsNoLongerThePreviousOne()
        {
            TContact staff = new TContact();
            staff.Add();
            staff.Update();
            TQuote quote = new TQuote();
            quote.Add();
            quote.ResponsibleUserID = staff.ID;
            Assert.Equal(staff.ID, quote.ResponsibleUserObject.ID);

            // An ID 1000 above a contact just created is taken not to exist. The object must then
            // become null and the name empty, rather than still showing the previous contact.
            quote.ResponsibleUserID = staff.ID + 1000;
            Assert.Null(quote.ResponsibleUserObject);
            Assert.Equal("", quote.ResponsibleUser);
        }

        [Fact]
        public void ChangedStatusAndCategoryAreReadAfterTheOldOnes()
        {
            // The chosen classification is neither default and has a description, so the change
            // can be told apart from the defaults.
            TClassification classification = TClassification.GetList().Find(o => o.ID != Settings.Quotes.Defaults.DefaultStatusID && o.ID != Settings.Quotes.Defaults.DefaultCategoryID && !string.IsNullOrEmpty(o.Description));
            TQuote quote = new TQuote();
            quote.Add();
            // Checks that a new quote does not already show this description before the IDs are
            // set.
            Assert.NotEqual(classification.Description, quote.QuoteStatusAsString + quote.QuoteCategoryAsString);
            quote.QuoteStatusClassificationID = classification.ID;
            quote.QuoteCategoryClassificationID = classification.ID;
            Assert.Equal(classification.Description, quote.QuoteStatusAsString);
            Assert.Equal(classification.Description, quote.QuoteCategoryAsString);
        }
    }
}
