/*
 * Builds the pick list of contact entries for a record. For each CONTACTITEMTYPE global setting it
 * adds one placeholder entry, and it then adds the record's stored contact items. The combined
 * list is sorted, and each entry's Index is set to its position in that order. ToString shows the
 * entry's description, or the setting text for its method when the description is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garrora
{
    public class ContactItemContainer
    {
        #region Properties
        
        public int ID
        {
            get; set;
        }
        public int Index
        {
            get; set;
        }
        public bool IsValue
        {
            get; set;
        }
        public string Description
        {
            get; set;
        }
        public string Value
        {
            get; set;
        }
        public bool PrivateData
        {
            get; set;
        }
        public eContactMethod ContactMethod
        {
            get; set;
        }
        public string GUID
        {
            get; set;
        }

        /// <summary>
        /// When there is no Description, this falls back to the CONTACTITEMTYPE setting value named
        /// by the ContactMethod.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            if (string.IsNullOrEmpty(Description))
            {
                s = Data.TGlobalSetting.GetValue("CONTACTITEMTYPE", ContactMethod.ToString(), true); ;
            }
            else
            {
                s = Description;
            }

            return s;
        }

        #endregion

        #region Methods

        public ContactItemContainer(string description, int id, bool isValue, string value, eContactMethod contactMethod, string guid, bool privateData)
        {
            Description = description;
            ID = id;
            IsValue = isValue;
            Value = value;
            ContactMethod = contactMethod;
            GUID = guid;
            PrivateData = privateData;
        }

        /// <summary>
        /// Placeholders carry IsValue false, an empty Value and a fresh GUID. Stored items are
        /// added only when o is an address, company or contact with a nonzero ID.
        /// </summary>
        public static List<ContactItemContainer> GetList(Data.TBase o, Data.TBase parentToLock)
        {
            int ID = 0;
            string Table = "";
            List<ContactItemContainer> NewList = new List<ContactItemContainer>();
            List<Data.TGlobalSetting> l = Data.TGlobalSetting.GetListOfSection("CONTACTITEMTYPE");
            foreach (Data.TGlobalSetting cg in l)
            {
                eContactMethod cim;
                try
                {
                    // Keys that don't match an eContactMethod name, ignoring case, become Unknown
                    // instead of throwing.
                    cim = (eContactMethod)System.Enum.Parse(typeof(eContactMethod), cg.Key, true); ;
                }
                catch (System.ArgumentException)
                {
                    cim = eContactMethod.Unknown;
                }
                NewList.Add(new ContactItemContainer(cg.Value, cg.ID, false, "", cim, System.Guid.NewGuid().ToString(), false));
            }
            if (o != null)
            {
                ID = o.ID;
                Table = o._databaseTableName;
            }
            // A null o leaves ID at 0, so this check also keeps o from being dereferenced. Other
            // TBase types add no items.
            if (ID != 0)
            {
                List<Data.TContactItem> ll = new List<Data.TContactItem>();
                Data.TAddress pa = o as Data.TAddress;
                Data.TCompany pc = o as Data.TCompany;
                Data.TContact pco = o as Data.TContact;
                if (pa != null)
                {
                    ll = pa.ContactItems;
                }
                else if (pc != null)
                {
                    ll = pc.ContactItems;
                }
                else if (pco != null)
                {
                    ll = pco.ContactItems;
                }
                foreach (Data.TContactItem ci in ll)
                {
                    eContactMethod lcim = ci.ContactType;
                    string s1 = ci.Description;
                    NewList.Add(new ContactItemContainer(s1, ci.ID, true, ci.Value, lcim, ci.GUID, ci.PrivateStaffData));
                }
            }

            // The sort is by Description ascending, then Value descending. A placeholder has an
            // empty Value, so items sharing its description come before it. Index then records the
            // sorted position, starting at 0.
            NewList = (
                from x in NewList
                orderby x.Description, x.Value descending
                select x
                ).ToList();
            for (int i = 0; i < NewList.Count; i++)
            {
                NewList[i].Index = i;
            }
            return NewList;
        }
        #endregion
    }
}
