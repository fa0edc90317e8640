/*
 * Maps one batch row to a read-only object: the table name comes from the metadata registered for
 * TBatch, and the five attribute-tagged properties have private setters that only LoadDataSpecific
 * fills from a data reader. It declares no related objects, so its result-building override is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X {
	public class XBatch : XBase {
		#region XDataBaseTable
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TBatch)].DatabaseTable; } }
		#endregion

		#region Properties
		[XField("Carrier")]
		public string Carrier { get; private set; }

		[XField("BatchRef")]
		public string BatchRef { get; private set; }

		[XField("SerialNo")]
		public string SerialNo { get; private set; }

		[XField("ReceivedDate")]
		public DateTime ReceivedDate { get; private set; }

		[XField("ExpiryDate")]
		public DateTime ExpiryDate { get; private set; }
		#endregion

		#region BuildResult
		internal override void BuildResultSpecific(string path, XStuff stuff) {

		}
		#endregion

		#region LoadData
		/// <summary>
		/// Each field item pairs a column name with a reader ordinal. Names without a case here are
		/// skipped, so their properties keep their default values, such as DateTime.MinValue for
		/// the two dates.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			foreach (FieldItem fi in nonXBaseFieldItems) {
				switch (fi.FieldName) {
					case "Carrier":
						Carrier = XAssignValue(Carrier, dr[fi.Ordinal]);
						break;
					case "BatchRef":
						BatchRef = XAssignValue(BatchRef, dr[fi.Ordinal]);
						break;
					case "SerialNo":
						SerialNo = XAssignValue(SerialNo, dr[fi.Ordinal]);
						break;
					case "ReceivedDate":
						ReceivedDate = XAssignValue(ReceivedDate, dr[fi.Ordinal]);
						break;
					case "ExpiryDate":
						ExpiryDate = XAssignValue(ExpiryDate, dr[fi.Ordinal]);
						break;
				}
			}
		}
		#endregion
	}
}
