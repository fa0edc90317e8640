/*
 * Provides DevExpress filter evaluation for report data, plus a holder for the inputs and outcome
 * of loading summary results. GarroraEvaluatorContextDescriptor resolves every property,
 * collection and nested path named in a criteria expression by calling ThreadHelper.GetValue on
 * the row object. ReportFilter.ApplyFilter parses a criteria string and runs it over a list using
 * that descriptor.
 */
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data.X.Amalgamation;
using Garrora.Search;
using Garrora.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garrora.ReportClasses {
	/// <summary>
	/// Minimal class to help with all of the reports.
	/// </summary>
	public class GarroraEvaluatorContextDescriptor : DevExpress.Data.Filtering.Helpers.EvaluatorContextDescriptor {
		public override IEnumerable GetCollectionContexts(object source, string collectionName) {
			// A value that is not IEnumerable comes back as null instead of throwing.
			return ThreadHelper.GetValue(source, collectionName) as IEnumerable;
		}
		public override DevExpress.Data.Filtering.Helpers.EvaluatorContext GetNestedContext(object source, string propertyPath) {
			// A nested context reuses this same descriptor on the object found at the given path. Nested
			// paths are resolved by the same name lookup, not by type metadata.
			object nested = ThreadHelper.GetValue(source, propertyPath);
			// A null object at the path gives a null context rather than one wrapping null.
			if (nested == null)
				return null;
			return new DevExpress.Data.Filtering.Helpers.EvaluatorContext(this, nested);
		}
		public override object GetPropertyValue(object source, DevExpress.Data.Filtering.Helpers.EvaluatorProperty propertyPath) {
			return ThreadHelper.GetValue(source, propertyPath.PropertyPath);
		}
	}

	//===========================================================

	/// <summary>
	/// Static class to handle generic filtering.
	/// </summary>
	public static class ReportFilter {
		public static IList ApplyFilter(Type resultType, IList data, string dxFilter) {
			// An empty list is returned unchanged without parsing dxFilter; otherwise the result
			// is whatever Filter returns, or null if that is not an IList.
			if (data.Count > 0) {
				var crit = DevExpress.Data.Filtering.CriteriaOperator.Parse(dxFilter);
				var ee = new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(new GarroraEvaluatorContextDescriptor(), crit, false);
				return ee.Filter(data) as System.Collections.IList;
			}
			return data;
		}
	}

	//==========================================================

	public class LoadData_XAGenericSUMMARY_ASync_Info<T> where T : XABase, new() {
		// In
		public List<string> SelectedProperties { get; private set; }
		public bool SetupColumns { get; private set; }
		public bool UseSavedColumnOrder { get; private set; }
		public TSearchCriteriaGroup SearchCriteria { get; private set; }

		public List<PropertyContainer> SelectedColumns { get; private set; }
		public List<PropertyContainer> SubObjectSelectedColumns { get; private set; }
		public XReportSuperObject.eMultipleClassificationGroupingMode XSummaryClassificationGroupingMode { get; private set; }

		public ReportDescriptor ReportDescriptor { get; private set; }

		// Out
		public enum eResult { Success, Cancelled, Error }
		/// <summary>
		/// Result, ErrorText, Results and Groups are public settable outputs, while the input
		/// properties can be set only by the constructor.
		/// </summary>
		public eResult Result { get; set; }
		public string ErrorText { get; set; }
		public List<XGenericSummaryReport<T>> Results { get; set; }
		public List<XReportGroupingSpecBase> Groups { get; set; }

		// Construct
		public LoadData_XAGenericSUMMARY_ASync_Info(List<string> selectedProperties, bool setupColumns, bool useSavedColumnOrder, TSearchCriteriaGroup searchCriteria, List<PropertyContainer> selectedColumns, List<PropertyContainer> subObjectSelectedColumns, XReportSuperObject.eMultipleClassificationGroupingMode xSummaryClassificationGroupingMode, ReportDescriptor reportDescriptor) {
			this.SelectedProperties = selectedProperties;
			this.SetupColumns = setupColumns;
			this.UseSavedColumnOrder = useSavedColumnOrder;
			this.SearchCriteria = searchCriteria;
			this.SelectedColumns = selectedColumns;
			this.SubObjectSelectedColumns = subObjectSelectedColumns;
			this.XSummaryClassificationGroupingMode = xSummaryClassificationGroupingMode;
			this.ReportDescriptor = reportDescriptor;
		}
	}
}
