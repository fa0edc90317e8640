/*
 * Holds a tax code as read-only data: a description, a numeric code and a rate, loaded from a row
 * by LoadDataSpecific. It has no linked objects, so BuildResultSpecific adds nothing.
 * XPurchaseCreditItem reaches it through TaxCode.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X {
	#region XTaxCode

	public class XTaxCode : XBase {

		#region Table

		protected override string GetDatabaseTableName {
			get {
				return TConst.ObjectMetadata[typeof(TTaxCode)].DatabaseTable;
			}
		}
		public override Garrora.Search.TSearch GetSearchObject() {
			return new Garrora.Search.TTaxCodeSearch();
		}

		#endregion
		#region Fields

		[XField("Description")]
		public string Description { get; private set; }

		[XField("Code")]
		public int Code { get; private set; }

		[XField("TaxRate")]
		public decimal TaxRate { get; private set; }

		#endregion
		#region Build Result Specific

		/// <summary>
		/// There are no related objects to attach, so the body is empty.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff) {
		}

		#endregion
		#region IO

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			// Each listed column is matched by name and read by ordinal, and unmatched names are
			// ignored.
			foreach (FieldItem fi in nonXBaseFieldItems) {
				switch (fi.FieldName) {
					case "Description":
						Description = XAssignValue(Description, dr[fi.Ordinal]);
						break;
					case "Code":
						Code = XAssignValue(Code, dr[fi.Ordinal]);
						break;
					case "TaxRate":
						TaxRate = XAssignValue(TaxRate, dr[fi.Ordinal]);
						break;
				}
			}
		}
		#endregion

	}

	#endregion
}
