/*
 * Loads the contacts linked to one company's addresses, with each contact's newest email,
 * telephone, fax and mobile values, as a list of MContact rows. GetListForCompany builds one SQL
 * query, has Data.Sql.Format place the company ID into it, and passes the text to
 * MDBGetter<MContact>, which returns the mapped list. The properties are named after the query's
 * column aliases, such as CompanyID, Email and Telephone.
 */
using System.Collections.Generic;

namespace Garrora.Data_Classes.DBModels
{
    public class MContact : MBase
    {
        public int ID { get; set; }
        public string SyncGUID { get; set; }
        public int CompanyID { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public bool MainContact { get; set; }
        public bool InvoiceContact { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public MContact() { }

        public static List<MContact> GetListForCompany(int companyID)
        {
            // Only current, live, non-draft addresses are read, and links and contact items also
            // skip queued rows. Because the joins are left joins, an address with no live link
            // still yields a row whose contact columns are null, and a contact linked to two of
            // the company's addresses yields two rows. Each outer apply takes the contactItem row
            // with the highest ID for its type, so a newer value hides an older one.
            var sql = @"select Address.ForeignID as 'CompanyID', Contact.ID, Contact.SyncGUID, Contact.Salutation, Contact.FirstName, Contact.Surname, ContactLink.MainContact, ContactLink.InvoiceContact, Email.Value as 'Email', Telephone.Value as 'Telephone', Fax.Value as 'Fax',Mobile.Value as 'Mobile' from (Select * From Address where CurrentVersion = 1 and Archived =0 and Deleted = 0 and __Draft = 0) as Address left join(Select ContactID, AddressGrouping, MainContact, InvoiceContact from ContactLink where Archived = 0 and Deleted = 0 and __Draft = 0 and (Queued = 0 or Queued is null)) as ContactLink on ContactLink.AddressGrouping = Address.Grouping left join Contact on Contact.ID = ContactLink.ContactID outer apply(Select top 1 Value, ForeignID From contactItem where  ForeignTable = '[Contact]' and ContactType = 'Email' and Archived = 0 and Deleted = 0 and __Draft = 0 and(Queued = 0 or Queued is null) and ForeignID = Contact.ID order by ID desc) as Email outer apply(Select top 1 Value, ForeignID From contactItem where ForeignTable = '[Contact]' and ContactType = 'Telephone' and Archived = 0 and Deleted = 0 and __Draft = 0 and(Queued = 0 or Queued is null) and ForeignID = Contact.ID order by ID desc) as Telephone outer apply(Select top 1 Value, ForeignID From contactItem where ForeignTable = '[Contact]' and ContactType = 'Fax' and Archived = 0 and Deleted = 0 and __Draft = 0 and(Queued = 0 or Queued is null)  and ForeignID = Contact.ID order by ID desc) as Fax outer apply(Select top 1 Value, ForeignID From contactItem where ForeignTable = '[Contact]' and ContactType = 'Mobile' and Archived = 0 and Deleted = 0 and __Draft = 0 and(Queued = 0 or Queued is null) and ForeignID = Contact.ID order by ID desc) as Mobile where Address.ForeignID = {0}";
            var MDBGetter = new MDBGetter<MContact>();
            var sqlFormatted = Data.Sql.Format(sql, companyID);
            return MDBGetter.GetList(sqlFormatted);
        }
    }
}
