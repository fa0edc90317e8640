/*
 * Loads one location row by matching each listed field name and reading its value by ordinal; with
 * nothing joined, building the result does nothing.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X {
	/// <summary>
	/// A stock location that holds only a description and has no joined references.
	/// </summary>
	public class XProductLocation : XBase {
		#region XDataBaseTable
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TProductLocation)].DatabaseTable; } }
		#endregion

		#region Properties
		[XField("Description")]
		public string Description { get; private set; }
		#endregion

		#region BuildResult
		internal override void BuildResultSpecific(string path, XStuff stuff) {

		}
		#endregion

		#region LoadData
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			// Description is set only when its field is listed in nonXBaseFieldItems; other names
			// are ignored, and an absent field leaves Description unchanged.
			foreach (FieldItem fi in nonXBaseFieldItems) {
switch (fi.FieldName) {
						case "Description":
					Description = XAssignValue(Description, dr[fi.Ordinal]);
					break;
}
            }
		}
		#endregion
	}
}
