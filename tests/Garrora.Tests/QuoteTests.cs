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

            TSalesOrder so = quote.CreateSO(TQuote.eCreateSOGrouping.seperately, false, false, false, false);
            Settings.Quotes.SOCreation.SetSOItemQtytoHrs = false;
            Assert.Equal(13.5m, so.Items.Find(o => o.PartRef == "MILEAGE").Total);
        }
    }
}
