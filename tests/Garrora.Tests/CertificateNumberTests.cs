using System;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Models;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class CertificateNumberTests
    {
        public CertificateNumberTests(NewDatabase db)
        {
        }

        /// <summary>
        /// A starting number set on the numbering page (CertificateStartingNumbersContainer, as
        /// CertNumberingModel.Save stores it) is what the page reads again
        /// (TCertificateNumber.GetStartNumber) and is among the type's unused numbers that the
        /// upload sends (TCertificateNumber.GetUnusedForType).
        /// </summary>
        [Fact]
        public void AStartingNumberSetOnTheNumberingPageIsReadBackAndSent()
        {
            TVerifiedTemplate template = new TVerifiedTemplate { SchemaGUID = Guid.NewGuid().ToString(), ShortCode = "GSR", Description = "Gas safety record" };
            CertificateStartingNumbersContainer page = new CertificateStartingNumbersContainer(template);
            page.StartingNumber = 300;
            page.SaveSetNumbers();

            Assert.Equal(300, new CertificateStartingNumbersContainer(template).StartingNumber);
            Assert.Contains(TCertificateNumber.GetUnusedForType(template.SchemaGUID), n => n.IsStartingNumber && n.Number == 300);
        }

        /// <summary>
        /// A number range searched from a start number alone (the end number left at 0) lists the
        /// numbers from the start up (CertificateNumbersViewModel with its CertificateNumberFilter).
        /// </summary>
        [Fact]
        public void ANumberSearchWithOnlyAStartNumberListsTheNumbersFromIt()
        {
            string schema = Guid.NewGuid().ToString();
            foreach (int n in new[] { 770005, 770007 })
            {
                TCertificateNumber number = new TCertificateNumber { Number = n, SchemaGUID = schema, TypeCode = "GSR" };
                number.Add();
                number.Update();
            }

            WelviMex.Models.CertificateNumbersViewModel numbers = new WelviMex.Models.CertificateNumbersViewModel(false, false, null);
            numbers.Filters.GetFilter<CertificateNumberFilter>().StartNumber = 770006;
            numbers.LoadNumbers(null, null, null);

            Assert.Contains(numbers.CertificateNumbers, n => n.Number == 770007);
            Assert.DoesNotContain(numbers.CertificateNumbers, n => n.Number == 770005);
        }
    }
}
