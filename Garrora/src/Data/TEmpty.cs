using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Web;

namespace Garrora.Data
{
	/// <summary>
	/// Generated Class for Empty
	/// </summary>
    [DataContract]
    public class TEmpty : TBase
	{
		// For convenience, copy these static strings and paste them into the code
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TEmpty)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TEmpty)].FriendlyName;


		#region Properties
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
		#endregion
		#region Constructors
		/// <summary>
		/// Uses ID -1, so no database read takes place.
		/// </summary>
		public TEmpty() : this(-1,eReadOptions.none)     //Blank constructor  
		{
		}
		public TEmpty(int ItemID, eReadOptions opt) : base(ItemID,opt)     //Constructor based on ID
		{
			_keepHistory = false;             //History will not be kept for this data type
			if (ItemID > 0)
			{
				ReadDatabase();		//Load the data based on the ID
			}
		}
		#endregion
		#region GetList
		/// <summary>
		/// Returns null, not an empty list, so callers must check for null.
		/// </summary>
		public static List<TEmpty> GetList()
		{
			return null;
		}
		#endregion

		protected override eDeleteMethod DeleteMethod()
		{
			// Deleting archives the row instead of removing it.
			return eDeleteMethod.Archive;
		}
		#region UpdateSpecific
		/// <summary>
		/// This record has no columns of its own to write.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
		}
		#endregion
		#region LoadDataSpecific
		/// <summary>
		/// This record has no columns of its own to load.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
		}
		#endregion

	}
}
