/*
 * Keeps the contact entries shown in a record's three layout slots as a text of
 * "contactItemID,globalSettingID|" pairs. SetDefaultContactItemLayout builds and saves this text
 * when a record has none. CalculateContactItemDisplayList parses the text back into pairs, and
 * GenerateContactItemSerialization copies the first three pairs onto a holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora
{
	public class ContactItem
	{
		#region Static Items
		/// <summary>
		/// This only acts when the stored text is null or empty, and returns null otherwise. It
		/// fills up to three slots: first from the record's own items in order, then from contact
		/// methods those items don't cover.
		/// </summary>
		public static List<TContactItemDisplay> SetDefaultContactItemLayout(string table,int ID,string _ContactItemDisplaySerialization, List<Data.TContactItem> ContactItems)
		{
			List<TContactItemDisplay> TempList = null;
			int max = 3;
			int count = 0;
			if (_ContactItemDisplaySerialization == null || _ContactItemDisplaySerialization =="")
			{
				List<eContactMethod> usedTypes = new List<eContactMethod>();
				_ContactItemDisplaySerialization = "";
				foreach (Data.TContactItem ci in ContactItems)
				{
					if (count < max)
					{
						// A real item takes a slot as "ID,0". Its type is recorded so that the
						// same method isn't also offered as an empty slot.
						_ContactItemDisplaySerialization = _ContactItemDisplaySerialization + ci.ID.ToString() +",0|";
						count++;
						if (!usedTypes.Contains(ci.ContactType))
						{
							usedTypes.Add(ci.ContactType);
						}
					}
				}
        // This collects the methods, other than Unknown, that no used item had, in enum order.
        List<eContactMethod> OtherTypes = new List<eContactMethod>();
        foreach (eContactMethod cim in System.Enum.GetValues(typeof(eContactMethod)))
        {
          if (cim != eContactMethod.Unknown && !usedTypes.Contains(cim))
          {
            OtherTypes.Add(cim);
          }
        }
        foreach (eContactMethod cim in OtherTypes)
        {
          if (count < max)
          {
            int GlobalSettingID = Data.TGlobalSetting.GetID("CONTACTITEMTYPE", cim.ToString());
            // Empty slots hold item 0 plus the method's setting ID. For example, one item with ID
            // 5 and free methods with setting IDs 12 and 13 give "5,0|0, 12|0, 13|".
            // Convert.ToInt32 still reads the space after the comma.
            _ContactItemDisplaySerialization = _ContactItemDisplaySerialization + "0, " + GlobalSettingID.ToString() + "|";
            count++;
          }
        }
        // The default is saved on the row, so the next call finds a non-empty text and returns
        // null.
        Data.Sql.Execute(Data.Sql.Format("update {0} set [ContactItemDisplaySerialization]='{1}' where ID={2}", table, _ContactItemDisplaySerialization, ID));
				TempList = CalculateContactItemDisplayList(_ContactItemDisplaySerialization);
			}
			return TempList;
		}

		/// <summary>
		/// This method secilaizes the specifeid list into a string pattern currently of [id1,type1|id2,type2|id3,type3] which is used when doing forms laout on contacts.
		/// </summary>
		/// <param name="list">Collection of TContactitemDisplay objects</param>
		public static string CalculateContactItemDisplaySerialization(List<TContactItemDisplay> list)
		{
			string s = "";
			foreach (TContactItemDisplay cid in list)
			{
				// Each pair ends with '|'. The pairs (5,0) and (0,12) give "5,0|0,12|", and an
				// empty list gives "".
				s = s + cid.ContactItemID.ToString() + "," + cid.GlobalSettingID.ToString() + "|";
			}
			return s;
		}
    /// <summary>
    /// This keeps at most three segments and drops one trailing '|'. "5,0|7,0|0, 12|0, 13|" becomes
    /// "5,0|7,0|0, 12", and "5,0|" becomes "5,0|" again because of the empty final segment.
    /// </summary>
    public static string TruncSerialisedDisplayText(string s)
    {
      string r="";
      string []t = s.Split('|');
      int count = 0;
      foreach (string si in t)
      {
        r = r + si + "|";
        count++;
        if (count >= 3) break;
      }
      if (r.EndsWith("|"))
      {
        r = r.Substring(0, r.Length - 1);
      }
      return r;
    }
    /// <summary>
    /// Null input gives an empty list. Empty segments are skipped, and non-numeric ones are dropped
    /// by the catch, so "5,0|x,1|" yields only (5,0).
    /// </summary>
    public static List<TContactItemDisplay> CalculateContactItemDisplayList(string ContactItemDisplaySerialization)
    {
      List<TContactItemDisplay> result = new List<TContactItemDisplay>();
      if (ContactItemDisplaySerialization != null)
      {
				result = new List<TContactItemDisplay>();
        string[] sell = ContactItemDisplaySerialization.Split('|');
        foreach (string buf in sell)
        {
          if (buf.Length > 0)
          {
            string[] sell2 = buf.Split(',');
						try
						{
							int ContactItemID = Convert.ToInt32(sell2[0]);
							int GlobalSettingID = Convert.ToInt32(sell2[1]);
							result.Add(new TContactItemDisplay(ContactItemID, GlobalSettingID));
						}
						catch(FormatException)
						{
						}
					}
        }
      }
      return result;
    }
		/// <summary>
		/// This creates any missing slot, then fills the slots in order from the parsed pairs.
		/// Slots past the parsed count are reset to 0,0, and pairs after the third are ignored.
		/// </summary>
		public static void GenerateContactItemSerialization(Interfaces.IHasContactItems items,string _ContactItemDisplaySerialization)
		{
			List<TContactItemDisplay> _list = CalculateContactItemDisplayList(_ContactItemDisplaySerialization);

			if (items.ContactItemDisplayInfoItem1 == null) items.ContactItemDisplayInfoItem1 = new TContactItemDisplay(0,0);
			if (items.ContactItemDisplayInfoItem2 == null) items.ContactItemDisplayInfoItem2 = new TContactItemDisplay(0,0);
			if (items.ContactItemDisplayInfoItem3 == null) items.ContactItemDisplayInfoItem3 = new TContactItemDisplay(0,0);
			if (_list.Count > 0)
			{
				items.ContactItemDisplayInfoItem1.ContactItemID = _list[0].ContactItemID;
				items.ContactItemDisplayInfoItem1.GlobalSettingID = _list[0].GlobalSettingID;
			}
			else
			{
				items.ContactItemDisplayInfoItem1.ContactItemID = 0;
				items.ContactItemDisplayInfoItem1.GlobalSettingID = 0;
			}

			if (_list.Count > 1)
			{
				items.ContactItemDisplayInfoItem2.ContactItemID = _list[1].ContactItemID;
				items.ContactItemDisplayInfoItem2.GlobalSettingID = _list[1].GlobalSettingID;
			}
			else
			{
				items.ContactItemDisplayInfoItem2.ContactItemID = 0;
				items.ContactItemDisplayInfoItem2.GlobalSettingID = 0;
			}

			if (_list.Count > 2)
			{
				items.ContactItemDisplayInfoItem3.ContactItemID = _list[2].ContactItemID;
				items.ContactItemDisplayInfoItem3.GlobalSettingID = _list[2].GlobalSettingID;
			}
			else
			{
				items.ContactItemDisplayInfoItem3.ContactItemID = 0;
				items.ContactItemDisplayInfoItem3.GlobalSettingID = 0;
			}
		}
		#endregion
	}
}
