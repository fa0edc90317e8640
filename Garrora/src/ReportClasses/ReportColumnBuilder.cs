/*
 * Turns selected PropertyContainer entries into ColumnDef objects, each holding a column's field
 * binding path, caption, visible order, width and formatting. Plain columns come from the report
 * type's public members and from certain property descriptors. Aggregate columns come from
 * selected entries that have an aggregate function, and classification columns from entries that
 * carry a classification or match a classification grouping. The two public entry points run these
 * builders in turn and pass one counter by reference through all of them, so without saved order
 * the VisibleIndex values continue from builder to builder. The plain-column builder returns the
 * entries it matched and the classification builders skip those, and each entry point then sorts
 * its columns by where their entry sits in the selection list.
 */
using Garrora.Data.X;
using Garrora.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Garrora.ReportClasses {
	//===========================================================
	// Column setup routine

	/// <summary>
	/// Definition object for a report column. A list of these are created to represent the column defintion
	/// -> call the relevant routine off of ReportColumnBuilder to create these objects
	/// </summary>
	public class ColumnDef {

		/// <summary>
		/// Rather than use the inheritance to create a specific object, I have a tag for object completeness/
		/// It all works...
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Every builder in ReportColumnBuilder sets this to true.
		/// </summary>
		public bool Visible { get; set; }

		/// <summary>
		/// Binding path into the row object, e.g. "FirstObject.Name" for a sub-object member,
		/// "AggregateProperties.SUM_Amount" for an aggregate, or a classification path ending in a
		/// value suffix such as ".ValueDecimal".
		/// </summary>
		public string FieldName { get; set; }

		/// <summary>
		/// Filled by the builders with an attribute heading, the prefixed member name, an aggregate
		/// caption, or the entry's Description or PropertyName.
		/// </summary>
		public object Caption { get; set; }

		/// <summary>
		/// Stays 0 unless the entry has a positive ColumnWidth, except in
		/// SetupColumnsClassification, which copies the width whatever its value.
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Either the saved PropertyContainer.ColumnOrder or the next value of the shared counter;
		/// the order of the returned list comes from sorting, not from this value.
		/// </summary>
		public int VisibleIndex { get; set; }

		public GarroraReportOptions.eSummaryType SummaryType { get; set; }

		public GarroraReportOptions.eDisplayFormat DisplayFormat { get; set; }

		public GarroraReportOptions.eAlignment Alignment { get; set; }

		/// <summary>
		/// Fixed at construction: Normal for member columns, Aggregate and Classification for the
		/// other builders.
		/// </summary>
		public ColumnDef.eType ColumnType { get; private set; }

		/// <summary>
		/// Starts as None; builders set Money or Time from the display format, and a date grouping
		/// option on the entry then replaces that with a Year format.
		/// </summary>
		public ColumnDef.eFormatType FormatType { get; set; }

		public enum eFormatType {  None, Money, Time, YearOnly, YearAndMonth, YearAndMonthAndDay }

		/// <summary>
		/// The selection entry this column was built from; it can be null for a default column that
		/// SetupColumnsCommon adds without a matching entry.
		/// </summary>
		public PropertyContainer PropertyContainer { get; private set; }

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="type"></param>
		/// <param name="pc"></param>
		public ColumnDef(ColumnDef.eType type, PropertyContainer pc) {
			FormatType = ColumnDef.eFormatType.None;
			ColumnType = type;
			this.PropertyContainer = pc;
		}

		public enum eType { Normal, Classification, Aggregate }
	}

	/// <summary>
	/// Class with static members which behaves as a base-class... allows code to share
	/// the below generics.
	/// </summary>
	public class ReportColumnBuilder {

		/// <summary>
		/// Gets some thread issues, this is a hack job but seems to work.
		/// </summary>
		/// <param name="col"></param>
		/// <param name="Property"></param>
		/// <param name="value"></param>
		private static void UpdateColumn2(ColumnDef col, string Property, object value) {
			// A null column is ignored. Otherwise the property named by Property is set through
			// ThreadHelper.SetValue; any exception is caught and only its message is written to
			// the console, so that property keeps its previous value and building goes on.
			if (col == null)
				return;

			try {
				ThreadHelper.SetValue(col, Property, value);
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Builds the column list for a summary report: main-type columns and aggregates go into
		/// one block, and sub-object columns (bound under "FirstObject.") and classification-group
		/// columns go into another, which comes first in the result.
		/// </summary>
		public static List<ColumnDef> SetupColumnsGenericSummary(bool useSavedColumnOrder, Type t, Type resultObjectType, List<PropertyContainer> selectedColumns, List<XReportGroupingSpecBase> groups, List<PropertyContainer> subObjectSelectedColumns) {

			//-- Normal, classification, aggregate columns

			List<ColumnDef> MainBlock = new List<ColumnDef>();

			//-- Subobject columns

			List<ColumnDef> SubObjetBlock = new List<ColumnDef>();

			// Passed by reference to every builder below, so without saved order the indexes run
			// on across blocks, e.g. three main columns and no aggregates take 0 to 2 and the
			// first sub-object column takes 3.
			int columnOrder = 0;

			//-- Main Columns
			var processedPCs = SetupColumnsInner(useSavedColumnOrder, resultObjectType, selectedColumns, false, "", false, MainBlock, ref columnOrder);
			// Aggregates are matched against members of t, not resultObjectType, and are added to
			// the main block.
			SetupXAggregateColumns(useSavedColumnOrder, t, selectedColumns, MainBlock, ref columnOrder);

			//-- Sub object columns
			SetupColumnsInner(useSavedColumnOrder, t, subObjectSelectedColumns, false, "FirstObject", true, SubObjetBlock, ref columnOrder);

			//-- Classification columns on main objects
			SetupColumnsInnerClassifications_summaryonly(useSavedColumnOrder, processedPCs, resultObjectType, subObjectSelectedColumns, false, "", groups, SubObjetBlock, ref columnOrder);

			//-- Sort on columns
			MainBlock.Sort((a, b) => selectedColumns.IndexOf(a.PropertyContainer).CompareTo(selectedColumns.IndexOf(b.PropertyContainer)));
			// The classification-group columns were also added to this block, and their entries
			// come from subObjectSelectedColumns, so they sort by that list's order too. An entry
			// not found gets IndexOf -1 and sorts first, and List.Sort is not stable, so equal
			// keys have no fixed order.
			SubObjetBlock.Sort((a, b) => subObjectSelectedColumns.IndexOf(a.PropertyContainer).CompareTo(subObjectSelectedColumns.IndexOf(b.PropertyContainer)));

			//-- Concat into one collection
			List<ColumnDef> result = new List<ColumnDef>();
			// Sub-object block first, then the main block; VisibleIndex values are not renumbered
			// to match this order.
			result.AddRange(SubObjetBlock);
			result.AddRange(MainBlock);

			return result;
		}

		/// <summary>
		/// To setup columns for x report... there can be 2 set of columns... obj and assoc obj
		/// Both are XBase objects though...
		/// </summary>
		public static List<ColumnDef> SetupColumns_XBase_XABase(bool useSavedColumnOrder, Type resultObjectType, List<PropertyContainer> selectedColumns, ref int colOrder) {
			//-- Main result collection...
			List<ColumnDef> result = new List<ColumnDef>();

			//-- Result type
			var processedPCs = SetupColumnsInner(useSavedColumnOrder, resultObjectType, selectedColumns, false, "", false, result, ref colOrder);
			// Adds classification columns only for selected entries that the member pass did not
			// match, so one entry never yields both kinds of column.
			SetupColumnsClassification(useSavedColumnOrder, selectedColumns, resultObjectType, processedPCs, "", result, ref colOrder);

			//-- Sort on item
			result.Sort((a, b) => selectedColumns.IndexOf(a.PropertyContainer).CompareTo(selectedColumns.IndexOf(b.PropertyContainer)));

			return result;
		}

		private static List<PropertyContainer> SetupColumnsInner(bool useSavedColumnOrder, Type t, List<PropertyContainer> selectedColumns, bool includeDefaultColumns, string subObjectPrefix, bool insert, List<ColumnDef> columns, ref int columnOrder) {
			// A non-empty prefix gets a dot, so "FirstObject" gives field names such as
			// "FirstObject.Name"; an empty prefix leaves names bare.
			if (subObjectPrefix != "") {
				subObjectPrefix = subObjectPrefix + ".";
			}

			return SetupColumnsCommon(useSavedColumnOrder, selectedColumns, t, insert, includeDefaultColumns, subObjectPrefix, columns, ref columnOrder);
		}

		private static void SetupColumnsInnerClassifications_summaryonly(bool useSavedColumnOrder, List<PropertyContainer> processedPCs, Type t, List<PropertyContainer> selectedColumns, bool includeDefaultColumns, string subObjectPrefix, List<XReportGroupingSpecBase> Xgroups, List<ColumnDef> columns, ref int colOrder) {
			if (subObjectPrefix != "") {
				subObjectPrefix = subObjectPrefix + ".";
			}
			// With no grouping specs no classification-group column can match, so nothing is
			// added.
			if (Xgroups != null) {
				SetupColumnsClassification_XSummary(useSavedColumnOrder, selectedColumns, processedPCs, Xgroups, columns, ref colOrder);
			}
		}

		//-- COMMON...

		// setup columns given type t
		public static List<PropertyContainer> SetupColumnsCommon(bool useSavedColumnOrder, List<PropertyContainer> selectedColumns, Type t, bool insert, bool includeDefaultColumns, string subObjectPrefix, List<ColumnDef> columns, ref int columnOrder, bool IsCsvExportReport = false) {
			// Gathers each entry that matched a member so callers can skip it later; an entry
			// matched by two members with the same name is added twice.
			List<PropertyContainer> processedPCs = new List<PropertyContainer>();

			List<MemberOrPDC> mems = new List<MemberOrPDC>();

			// Only property descriptors of the action-list answer type come from TypeDescriptor;
			// the rest come from reflection below, which returns public members of every kind,
			// methods and fields included.
			foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(t)) {
				if (prop is XActionListAnswerPropertyDescriptorBase) {
					mems.Add(new MemberOrPDC(prop));
				}
			}

			foreach (MemberInfo mem in t.GetMembers()) {
				mems.Add(new MemberOrPDC(mem));
			}

			// A member becomes a column only if its name matches a selected entry, or if default
			// columns were requested and its GarroraReportOptions says both CanShow and
			// ShowByDefault.
			foreach (var morp in mems) {
				bool canShow = false;
				bool showByDefault = false;
				bool isInReportOptions = false;
				GarroraReportOptions.eDisplayFormat displayFormat = GarroraReportOptions.eDisplayFormat.None;
				GarroraReportOptions.eSummaryType summaryType = GarroraReportOptions.eSummaryType.None;
				GarroraReportOptions.eAlignment alignment = GarroraReportOptions.eAlignment.Default;
				string columnHeading = "";
				Attribute[] atts;
				if (morp.IsMemberInfo) {
					atts = Attribute.GetCustomAttributes(morp.M);
				}
				else {
					List<Attribute> temp = new List<Attribute>();
					foreach (Attribute att in morp.PDC.Attributes) {
						temp.Add(att);
					}
					atts = temp.ToArray();
				}

				// In CSV export mode only the CsvImportFieldAttribute header is read and canShow
				// stays false, so default columns never appear and only selected members become
				// columns.
				if (IsCsvExportReport) {
					foreach (Attribute attribute in atts) {
						if (attribute is CsvImportFieldAttribute) {
							isInReportOptions = true;
							columnHeading = (attribute as CsvImportFieldAttribute).CsvHeader;
							break;
						}
					}
				}
				else {

					// The first GarroraReportOptions attribute found is used and any later ones
					// are ignored.
					foreach (Attribute attribute in atts) {
						if (attribute is GarroraReportOptions) {
							isInReportOptions = true;
							canShow = (attribute as GarroraReportOptions).CanShow;
							showByDefault = (attribute as GarroraReportOptions).ShowByDefault;
							columnHeading = (attribute as GarroraReportOptions).ColumnHeading;
							summaryType = (attribute as GarroraReportOptions).SummaryType;
							displayFormat = (attribute as GarroraReportOptions).DisplayFormat;
							alignment = (attribute as GarroraReportOptions).Alignment;
							break;
						}
					}
				}

				// Client must select column though.
				var visible = false;
				PropertyContainer pc = null;
				if (selectedColumns != null) {
					if (morp.IsMemberInfo) {
						// Find returns the first entry with that PropertyName, so if the same name
						// appears more than once in the selection, the earliest entry is used.
						pc = selectedColumns.Find(delegate (PropertyContainer o) { return o.PropertyName == morp.M.Name; });
					}
					else {
						pc = selectedColumns.Find(delegate (PropertyContainer o) { return o.PropertyName == morp.PDC.Name; });
					}
				}

				if (selectedColumns != null && pc != null) {
					visible = true;
					processedPCs.Add(pc);
				}

				// If visible, the client immediately deemed this column should be shown
				// If canshow and showbydefault, then it depends on a request to setup the default columns
				// For these determine the current column's definition
				if (visible || (isInReportOptions && canShow && showByDefault && includeDefaultColumns)) {
					// Add it
					ColumnDef colDef = new ColumnDef(ColumnDef.eType.Normal, pc);
					columns.Add(colDef);
					// Saved order applies only when an entry matched; a default column with no
					// entry always takes the next counter value.
					if (useSavedColumnOrder && pc != null) {
						UpdateColumn2(colDef, "VisibleIndex", pc.ColumnOrder);
					}
					else {
						UpdateColumn2(colDef, "VisibleIndex", columnOrder++);
					}
					if (pc != null && pc.ColumnWidth > 0)
						colDef.Width = pc.ColumnWidth;
					// Tag and PropertyContainer end up holding the same entry.
					UpdateColumn2(colDef, "Tag", pc);
					UpdateColumn2(colDef, "Visible", true);
					if (morp.IsMemberInfo) {
						UpdateColumn2(colDef, "FieldName", subObjectPrefix + morp.M.Name);
					}
					else {
						UpdateColumn2(colDef, "FieldName", subObjectPrefix + morp.PDC.Name);
					}
					// With no heading from the attribute, the caption is the prefixed member name,
					// e.g. "FirstObject.Name".
					if (columnHeading == "") {
						if (morp.IsMemberInfo) {
							UpdateColumn2(colDef, "Caption", subObjectPrefix + morp.M.Name);
						}
						else {
							UpdateColumn2(colDef, "Caption", subObjectPrefix + morp.PDC.Name);
						}
					}
					else {
						UpdateColumn2(colDef, "Caption", columnHeading);
					}
					UpdateColumn2(colDef, "DisplayFormat", displayFormat);
					UpdateColumn2(colDef, "SummaryType", summaryType);
					// Money maps to the Money format and TimeOnly to Time; any other display
					// format leaves FormatType at None.
					if (displayFormat == GarroraReportOptions.eDisplayFormat.Money)
						UpdateColumn2(colDef, "FormatType", ColumnDef.eFormatType.Money);
					else if (displayFormat == GarroraReportOptions.eDisplayFormat.TimeOnly)
						UpdateColumn2(colDef, "FormatType", ColumnDef.eFormatType.Time);
					UpdateColumn2(colDef, "Alignment", alignment);

					// A date grouping option replaces any format set above, e.g. a Money column
					// grouped by YearAndMonth ends up as YearAndMonth.
					if (pc != null && pc.GroupingOption != PropertyContainer.eGroupingOption.None) {
						switch (pc.GroupingOption) {
							case PropertyContainer.eGroupingOption.Year:
								UpdateColumn2(colDef, "FormatType", ColumnDef.eFormatType.YearOnly);
								break;
							case PropertyContainer.eGroupingOption.YearAndMonth:
								UpdateColumn2(colDef, "FormatType", ColumnDef.eFormatType.YearAndMonth);
								break;
							case PropertyContainer.eGroupingOption.YearAndMonthAndDay:
								UpdateColumn2(colDef, "FormatType", ColumnDef.eFormatType.YearAndMonthAndDay);
								break;
						}
					}
				}
			}

			return processedPCs;
		}

		/// <summary>
		/// Adds one Aggregate column for each selected entry whose PropertyName matches a public
		/// member of t and whose aggregate function is not None; the entry list must not be null.
		/// Formatting comes from the member's first GarroraReportOptions attribute.
		/// </summary>
		public static void SetupXAggregateColumns(bool useSavedColumnOrder, Type t, List<PropertyContainer> _selectedColumns, List<ColumnDef> columns, ref int columnOrder) {
			//-- Get members
			foreach (MemberInfo mem in t.GetMembers()) {
				GarroraReportOptions.eDisplayFormat displayFormat = GarroraReportOptions.eDisplayFormat.None;
				GarroraReportOptions.eSummaryType summaryType = GarroraReportOptions.eSummaryType.None;
				GarroraReportOptions.eAlignment alignment = GarroraReportOptions.eAlignment.Default;
				Attribute[] atts = Attribute.GetCustomAttributes(mem);
				foreach (Attribute attribute in atts) {
					if (attribute is GarroraReportOptions) {
						summaryType = (attribute as GarroraReportOptions).SummaryType;
						displayFormat = (attribute as GarroraReportOptions).DisplayFormat;
						alignment = (attribute as GarroraReportOptions).Alignment;
						break;
					}
				}

				//-- Columns are in the selectedcolumns collection...
				var pcs = _selectedColumns.FindAll(delegate (PropertyContainer o) { return o.ActualColumnAggFunction != PropertyContainer.eAggregateFunctionType.None && o.PropertyName == mem.Name; });
				foreach (PropertyContainer pc in pcs) {
					//-- Get the column name
					string colname = "AggregateProperties." + pc.ActualColumnAggFunction.ToString() + "_" + pc.PropertyName;

					// Add
					ColumnDef colDef = new ColumnDef(ColumnDef.eType.Aggregate, pc);
					columns.Add(colDef);
					// Saved order is read straight from the entry, which is never null here.
					if (useSavedColumnOrder) {
						colDef.VisibleIndex = pc.ColumnOrder;
					}
					else {
						colDef.VisibleIndex = columnOrder++;
					}
					if (pc.ColumnWidth > 0)
						colDef.Width = pc.ColumnWidth;
					UpdateColumn2(colDef, "Tag", pc);
					UpdateColumn2(colDef, "Visible", true);
					UpdateColumn2(colDef, "FieldName", colname);
					UpdateColumn2(colDef, "Caption", pc.ActualColumnAggFunction.ToString() + "(" + pc.Description + ")");
					colDef.DisplayFormat = displayFormat;
					// Only SUM columns keep the attribute's summary type; every other function
					// gets None.
					colDef.SummaryType = (pc.ActualColumnAggFunction == PropertyContainer.eAggregateFunctionType.SUM) ? summaryType : GarroraReportOptions.eSummaryType.None;
					colDef.Alignment = alignment;
				}
			}
		}

		/// <summary>
		/// To XBase and XABase columns
		/// </summary>
		/// <param name="selectedColumns"></param>
		/// <param name="t"></param>
		/// <param name="processedPCs"></param>
		/// <param name="subObjectPrefix"></param>
		/// <param name="columns"></param>
		/// <param name="colOrder"></param>
		/// <param name="IsCsvExportReport">To support CSV import</param>
		public static void SetupColumnsClassification(bool useSavedColumnOrder, List<PropertyContainer> selectedColumns, Type t, List<PropertyContainer> processedPCs, string subObjectPrefix, List<ColumnDef> columns, ref int colOrder, bool IsCsvExportReport = false) {
			// for amalgamation classifications sep by .
			var dotstr = "ClassificationContainer.";
			// Types derived from XBase or XABase bind classifications directly on the row, and
			// other types reach them through ClassificationContainer. IsSubclassOf is false for
			// XBase and XABase themselves, so those exact types keep the container prefix.
			if (t.IsSubclassOf(typeof(XBase)) || t.IsSubclassOf(typeof(Garrora.Data.X.Amalgamation.XABase))) {
				dotstr = "";
			}

			//-- Classifications!
			foreach (PropertyContainer pc in selectedColumns.FindAll(delegate (PropertyContainer o) { return o.Classification != null; })) {
				// Entries that the member pass already turned into columns are skipped.
				if (!processedPCs.Contains(pc)) {
					ColumnDef colDef = new ColumnDef(ColumnDef.eType.Classification, pc);
					columns.Add(colDef);
					if (useSavedColumnOrder) {
						colDef.VisibleIndex = pc.ColumnOrder;
					}
					else {
						colDef.VisibleIndex = colOrder++;
					}
					// Unlike the other builders, this copies the width even when it is zero or
					// negative.
					colDef.Width = pc.ColumnWidth;
					UpdateColumn2(colDef, "Tag", pc);
					UpdateColumn2(colDef, "Visible", true);
					//I must use the classification id in the fieldname... here that is classification.id
					if (pc.Classification != null) {
						// The value suffix depends on the classification: free or free-multi
						// numbers use .ValueInteger for whole numbers and .ValueDecimal otherwise,
						// with currency also getting the Money format; dates use .ValueDateTime,
						// yes/no uses .ValueBoolean, and every other case, non-free types
						// included, uses .ValuesString. e.g. with no prefixes and a type not
						// derived from XBase, a whole-number free classification binds to
						// "ClassificationContainer." + encoded ID + ".ValueInteger".
						if ((pc.Classification.ClassificationType == Data.eClassificationType.Free || pc.Classification.ClassificationType == Data.eClassificationType.FreeMulti) && pc.Classification.FreeType == Data.eClassificationFreeType.Number) {
							if (pc.Classification.FreeNumericFormat == Data.eClassificationFreeNumberFormat.WholeNumber) {
								UpdateColumn2(colDef, "FieldName", subObjectPrefix + dotstr + (string.IsNullOrEmpty(pc.ClassificationPropertyPrefix) ? "" : pc.ClassificationPropertyPrefix) + ClassificationUtils.EncodeClassification(pc.Classification.ID) + ".ValueInteger");
							}
							else if (pc.Classification.FreeNumericFormat == Data.eClassificationFreeNumberFormat.Currency) {
								UpdateColumn2(colDef, "FieldName", subObjectPrefix + dotstr + (string.IsNullOrEmpty(pc.ClassificationPropertyPrefix) ? "" : pc.ClassificationPropertyPrefix) + ClassificationUtils.EncodeClassification(pc.Classification.ID) + ".ValueDecimal");
								colDef.FormatType = ColumnDef.eFormatType.Money;
							}
							else {
								UpdateColumn2(colDef, "FieldName", subObjectPrefix + dotstr + (string.IsNullOrEmpty(pc.ClassificationPropertyPrefix) ? "" : pc.ClassificationPropertyPrefix) + ClassificationUtils.EncodeClassification(pc.Classification.ID) + ".ValueDecimal");
							}
						}
						else if ((pc.Classification.ClassificationType == Data.eClassificationType.Free || pc.Classification.ClassificationType == Data.eClassificationType.FreeMulti) && pc.Classification.FreeType == Data.eClassificationFreeType.DateTime) {
							UpdateColumn2(colDef, "FieldName", subObjectPrefix + dotstr + (string.IsNullOrEmpty(pc.ClassificationPropertyPrefix) ? "" : pc.ClassificationPropertyPrefix) + ClassificationUtils.EncodeClassification(pc.Classification.ID) + ".ValueDateTime");
						}
						else if ((pc.Classification.ClassificationType == Data.eClassificationType.Free || pc.Classification.ClassificationType == Data.eClassificationType.FreeMulti) && pc.Classification.FreeType == Data.eClassificationFreeType.YesNo) {
							UpdateColumn2(colDef, "FieldName", subObjectPrefix + dotstr + (string.IsNullOrEmpty(pc.ClassificationPropertyPrefix) ? "" : pc.ClassificationPropertyPrefix) + ClassificationUtils.EncodeClassification(pc.Classification.ID) + ".ValueBoolean");
						}
						else {
							UpdateColumn2(colDef, "FieldName", subObjectPrefix + dotstr + (string.IsNullOrEmpty(pc.ClassificationPropertyPrefix) ? "" : pc.ClassificationPropertyPrefix) + ClassificationUtils.EncodeClassification(pc.Classification.ID) + ".ValuesString");
						}
					}
					else {
						UpdateColumn2(colDef, "FieldName", subObjectPrefix + pc.PropertyName);
					}

					// The caption is the entry's Description in CSV mode or for types derived from
					// XBase or XABase, and its PropertyName otherwise.
					if (IsCsvExportReport) {
						UpdateColumn2(colDef, "Caption", pc.Description);
					}
					else if (t.IsSubclassOf(typeof(XBase)) || t.IsSubclassOf(typeof(Garrora.Data.X.Amalgamation.XABase))) {
						UpdateColumn2(colDef, "Caption", pc.Description); //no need to add subobject prefix as the properties of assoc won't be shown when params are deciding which cols to show.
					}
					else {
						UpdateColumn2(colDef, "Caption", pc.PropertyName);
					}
				}
			}
		}

		/// <summary>
		/// Adds a Classification column for each unprocessed entry that matches a classification
		/// grouping spec by classification ID and by prefix, where the spec's Property.Name plus a
		/// dot must equal the entry's ClassificationPropertyPrefix.
		/// </summary>
		public static void SetupColumnsClassification_XSummary(bool useSavedColumnOrder, List<PropertyContainer> selectedColumns, List<PropertyContainer> processedPCs, List<XReportGroupingSpecBase> Xgroups, List<ColumnDef> columns, ref int columnOrder) {
			//-- Classifications!
			foreach (PropertyContainer pc in selectedColumns) {
				if (!processedPCs.Contains(pc)) {
					// The break after the first matching spec limits each entry to at most one
					// column, even when several specs match.
					foreach (var prefix in Xgroups) {
						if (prefix is XReportClassificationGroupingSpec && (prefix as XReportClassificationGroupingSpec).Classification.ID == pc.ClassificationIDForLoadAndSave && (prefix as XReportClassificationGroupingSpec).Property.Name + "." == pc.ClassificationPropertyPrefix) {
							ColumnDef colDef = new ColumnDef(ColumnDef.eType.Classification, pc);
							columns.Add(colDef);
							if (useSavedColumnOrder) {
								colDef.VisibleIndex = pc.ColumnOrder;
							}
							else {
								colDef.VisibleIndex = columnOrder++;
							}
							if (pc.ColumnWidth > 0)
								colDef.Width = pc.ColumnWidth;
							UpdateColumn2(colDef, "Tag", pc);
							UpdateColumn2(colDef, "Visible", true);
							// e.g. property Owner and ID 12 give
							// "ClassificationGroupProperties.Owner_12".
							UpdateColumn2(colDef, "FieldName", "ClassificationGroupProperties." + (prefix as XReportClassificationGroupingSpec).Property.Name + "_" + pc.ClassificationIDForLoadAndSave.ToString());
							UpdateColumn2(colDef, "Caption", pc.Description);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Holds either a reflected member or a property descriptor.
		/// </summary>
		private class MemberOrPDC {

			/// <summary>
			/// Exactly one of M and PDC is set, depending on which constructor built the object.
			/// </summary>
			public MemberInfo M { get; private set; }

			public PropertyDescriptor PDC { get; private set; }

			/// <summary>
			/// True for an object built from a non-null MemberInfo; false means PDC holds the
			/// descriptor.
			/// </summary>
			public bool IsMemberInfo {
				get {
					return M != null;
				}
			}

			public MemberOrPDC(MemberInfo m) {
				M = m;
			}

			public MemberOrPDC(PropertyDescriptor pdc) {
				PDC = pdc;
			}
		}
	}
}
