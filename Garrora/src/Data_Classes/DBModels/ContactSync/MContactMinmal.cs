
/*
 * Loads a small contact shape (ID, company, salutation and name parts) through MDBGetter and
 * builds a display name from it. GetStaffContacts walks from the owner company's live, current
 * addresses to their contact links and then to the contacts. GetContacts fetches contacts directly
 * by ID. Neither method keeps state between calls.
 */
namespace Garrora.Data_Classes.DBModels.ContactSync 
{
    public class MContactMinmal : MBase 
    {
        public int ID { get; set; }
        public int CompanyID { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        /// <summary>
        /// Joins only the non-empty parts, each followed by a space except Surname. For example,
        /// "Mr", null and "Smith" give "Mr Smith", while "Mr", "John" and "" give "Mr John " with a
        /// trailing space. If every part is empty the result is "" rather than null.
        /// </summary>
        public string FullName 
        {
            get 
            {
                string name = "";
                if (!string.IsNullOrEmpty(Salutation)) {
                    name += Salutation + " ";
                }
                if (!string.IsNullOrEmpty(FirstName)) {
                    name += FirstName + " ";
                }
                if (!string.IsNullOrEmpty(Surname)) {
                    name += Surname;
                }
                return name;
            }
        }

        public static System.Collections.Generic.List<MContactMinmal> GetStaffContacts() 
        {
            // Addresses must be the current version and not archived, deleted or draft, and links
            // must not be archived, deleted, draft or queued. Because both joins are left joins,
            // an owner address with no live link still yields a row whose contact columns are
            // null.
            string v = "select Address.ForeignID as 'CompanyID', Contact.ID, Contact.Salutation, Contact.FirstName, Contact.Surname from (Select * From Address where CurrentVersion = 1 and Archived =0 and Deleted = 0 and __Draft = 0) as Address left join(Select ContactID, AddressGrouping from ContactLink where Archived = 0 and Deleted = 0 and __Draft = 0 and (Queued = 0 or Queued is null)) as ContactLink on ContactLink.AddressGrouping = Address.Grouping left join Contact on Contact.ID = ContactLink.ContactID where Address.ForeignID = {0}";
            MDBGetter<MContactMinmal> g = new MDBGetter<MContactMinmal>();
            string q = Garrora.Data.Sql.Format(v, new object[] {
                        Garrora.Data.TOwnerCompany.GetID()
            });
            return g.GetList(q);
        }

        public static System.Collections.Generic.List<MContactMinmal> GetContacts(System.Collections.Generic.List<int> contactIDs) 
        {
            // CompanyID is a constant 0 because this query never reads Address, so these rows
            // carry no company.
            string v = "select 0 as 'CompanyID', Contact.ID, Contact.Salutation, Contact.FirstName, Contact.Surname from Contact where ID in ({0})";
            MDBGetter<MContactMinmal> g = new MDBGetter<MContactMinmal>();
            // The IDs are joined with commas straight into the IN clause; [4, 9, 12] gives "ID in
            // (4,9,12)".
            string q = Garrora.Data.Sql.Format(v, new object[] {
                        string.Join(",", contactIDs)
            });
            return g.GetList(q);
        }
    }
}
