/*
 * Maps one classification row to read-only properties. LoadDataSpecific walks the field items that
 * the base type has not handled and copies each recognised column, by its ordinal in the reader,
 * into the matching property. The table name comes from the metadata registered for
 * TClassification, and searches use TClassificationSearch. ParentClassification is not read from
 * the reader; other code in the assembly sets it, and XClassificationLink reads it to decide how a
 * link's user value is picked.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.X
{
	public class XClassification : Garrora.Data.X.XBase
	{
		/// <summary>
		/// Resolved through TConst.ObjectMetadata on every read and keyed by TClassification rather
		/// than by this class, so rows load from the table registered for that type.
		/// </summary>
		protected override String GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.TClassification)].DatabaseTable; } }
		public override Garrora.Search.TSearch GetSearchObject() { return new Search.TClassificationSearch(); }

		[XField("ParentID")] public Int32 ParentID { get; private set; }
		[XField("Description")] public String Description { get; private set; }
		[XField("ClassificationType")] public String ClassificationType { get; private set; }
		[XField("FreeType")] public String FreeType { get; private set; }
		[XField("FreeNumericFormat")] public String FreeNumericFormat { get; private set; }
		[XField("AllowUserValues")] public Boolean AllowUserValues { get; private set; }
		[XField("Internal")] public Boolean Internal { get; private set; }
		[XField("ParentClassifications")] public String ParentClassifications { get; private set; }
		[XField("ReadOnly")] public Boolean ReadOnly { get; private set; }
		[XField("DefaultValue")] public String DefaultValue { get; private set; }
		[XField("Colour")] public Int32 Colour { get; private set; }
		[XField("RemoteHideForEngineer")] public Boolean RemoteHideForEngineer { get; private set; }
		[XField("RemoteHideForCustomer")] public Boolean RemoteHideForCustomer { get; private set; }
		[XField("InternalIdentifier")] public String InternalIdentifier { get; internal /* to enable assim */ set; }

		/// <summary>
		/// Not filled by LoadDataSpecific, so after a load it stays null until set; while it is
		/// null, XClassificationLink.UserValue returns null for links to this classification.
		/// </summary>
		public XClassification ParentClassification { get; internal set; }

		/// <summary>
		/// Adds no classification-specific steps to the build.
		/// </summary>
		internal override void BuildResultSpecific(String path, XStuff stuff)
		{
		}

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			// Only names listed in the switch are copied; any other field item is passed over.
			// Properties with no matching item keep their current values, which are the type
			// defaults on a fresh object.
			foreach (FieldItem item in nonXBaseFieldItems)
			{
				switch (item.FieldName)
				{
					case ("ParentID"):
						this.ParentID = XAssignValue(this.ParentID, dr[item.Ordinal]);
						break;

					case ("Description"):
						this.Description = XAssignValue(this.Description, dr[item.Ordinal]);
						break;

					case ("ClassificationType"):
						this.ClassificationType = XAssignValue(this.ClassificationType, dr[item.Ordinal]);
						break;

					case ("FreeType"):
						this.FreeType = XAssignValue(this.FreeType, dr[item.Ordinal]);
						break;

					case ("FreeNumericFormat"):
						this.FreeNumericFormat = XAssignValue(this.FreeNumericFormat, dr[item.Ordinal]);
						break;

					case ("AllowUserValues"):
						this.AllowUserValues = XAssignValue(this.AllowUserValues, dr[item.Ordinal]);
						break;

					case ("Internal"):
						this.Internal = XAssignValue(this.Internal, dr[item.Ordinal]);
						break;

					case ("ParentClassifications"):
						this.ParentClassifications = XAssignValue(this.ParentClassifications, dr[item.Ordinal]);
						break;

					case ("ReadOnly"):
						this.ReadOnly = XAssignValue(this.ReadOnly, dr[item.Ordinal]);
						break;

					case ("DefaultValue"):
						this.DefaultValue = XAssignValue(this.DefaultValue, dr[item.Ordinal]);
						break;

					case ("Colour"):
						this.Colour = XAssignValue(this.Colour, dr[item.Ordinal]);
						break;

					case ("RemoteHideForCustomer"):
						this.RemoteHideForCustomer = XAssignValue(this.RemoteHideForCustomer, dr[item.Ordinal]);
						break;

					case ("RemoteHideForEngineer"):
						this.RemoteHideForEngineer = XAssignValue(this.RemoteHideForEngineer, dr[item.Ordinal]);
						break;

					case ("InternalIdentifier"):
						this.InternalIdentifier = XAssignValue(this.InternalIdentifier, dr[item.Ordinal]);
						break;
				}
			}
		}
	}
}
