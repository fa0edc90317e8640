using System;
using Garrora.Data;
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
            string name = "Kettle Works " + Guid.NewGuid().ToString("N").Substring(0, 6);
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = name;
            company.Customer = true;
            company.Update();
            Assert.True(company.ID > 0);

            TCompany read = new TCompany(company.ID, TBase.eReadOptions.Active);
            Assert.Equal(name, read.CompanyName);
            Assert.True(read.Customer);

            read.CompanyName = name + " Ltd";
            read.Update();
            Assert.Contains(TCompany.GetList(), o => o.ID == company.ID && o.CompanyName == name + " Ltd");

            read.Delete();
            Assert.DoesNotContain(TCompany.GetList(), o => o.ID == company.ID);
        }
    }
}
