/*
 * Runs a report template into a list of typed rows, each an XABase subclass that reads its values
 * from the object held by AmalgamatorItem. Both static RunReport overloads funnel into _RunReport.
 * _RunReport settles the criteria and required properties, then either runs the search engine
 * named by the template's descriptor or goes through the result cache. Subclasses build one search
 * per underlying type with BuildMappedSearchCriteriaGroup, which rewrites criteria through mapping
 * attributes on field constants. Custom totals are taken from the wrapped object and released by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.ReportClasses;
using Garrora.Data.X.Amalgamation.Search;
using System.Collections;

namespace Garrora.Data.X.Amalgamation
{
	public abstract class XABase : Garrora.Data.X.Interfaces.IXClassificationTypeDescriptor, IDisposable,IXHasCustomTotals,Garrora.ReportClasses.IXSummaryReport
	{
		#region Search

		public abstract int ID { get; }

		public abstract List<XASearchItem_Base> BuildSearchEngines(List<XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, Garrora.Search.TSearchCriteriaGroup searchCriteria);
		/// <summary>
		/// Keeps the template's own criteria: the empty overriding list makes _RunReport ignore the
		/// null passed here.
		/// </summary>
		public static List<T> RunReport<T>(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, Int32 customerID, int userID, int contactID, IEnumerable<int> siteGroupings) where T : XABase, new()
		{
			return XABase._RunReport<T>(report, null, new List<eOverridingParams>(), cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		/// <summary>
		/// Uses searchCriteria in place of the template's criteria, even when searchCriteria is
		/// null.
		/// </summary>
		public static List<T> RunReport<T>(TReportTemplate report, Garrora.Search.TSearchCriteriaGroup searchCriteria, string cacheGuid, Core.eMinorFlavour minorFlavour, Int32 customerID, int userID, int contactID, IEnumerable<int> siteGroupings) where T : XABase, new()
		{
			return XABase._RunReport<T>(report, searchCriteria, new List<eOverridingParams>() { eOverridingParams.SearchCriteria }, cacheGuid, minorFlavour, customerID,userID,contactID,siteGroupings);
		}

		/// <summary>
		/// Runs the template for this row's own type; the row classes override it with the typed call.
		/// </summary>
		public virtual IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, Int32 customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			// Asking for seven parameters picks the overload without a criteria argument, so rows
			// built this way always use the template's criteria; closing it over GetType() yields
			// the runtime subclass.
			System.Reflection.MethodInfo runReport = typeof(XABase).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
				.First(m => m.Name == nameof(RunReport) && m.IsGenericMethodDefinition && m.GetParameters().Length == 7);
			return (IList)runReport.MakeGenericMethod(GetType()).Invoke(null, new object[] { report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings });
		}

		enum eOverridingParams
		{
			SearchCriteria
		}

		private static List<T> _RunReport<T>(TReportTemplate template, Garrora.Search.TSearchCriteriaGroup searchCriteria, List<eOverridingParams> overridingParams, string cacheID, Core.eMinorFlavour minorFlavour, Int32 customerID, int userID, int contactID, IEnumerable<int> siteGroupings) where T : XABase, new()
		{
			// Caller criteria win only when flagged as overriding; either way the flavour-specific
			// ID filter is added afterwards, and the property list comes from the template's
			// selected columns.
			Garrora.Search.TSearchCriteriaGroup searchCriteriaFinal = (overridingParams.Contains(eOverridingParams.SearchCriteria) ? searchCriteria : template.SearchCriteria);
			var requiredProps = XBase.SelectedColumnsToXProperties(template.SelectedColumns);
			searchCriteriaFinal = XBase.RunReportAddFlavourSpecificIDtoSearch(template, searchCriteriaFinal, minorFlavour, customerID, userID, contactID, siteGroupings);
			// An empty or null cache ID runs a fresh search; any other ID hands the same inputs to
			// the result cache.
			if (string.IsNullOrEmpty(cacheID))
			{
				XASearchEngineBase engine = Activator.CreateInstance(template.reportDescriptor.SearchClass, new object[] { template.reportDescriptor.XA_ObjectTypes }) as XASearchEngineBase;
				engine.Init(requiredProps, searchCriteriaFinal);
				return engine.GetList<T>();
			}
			else
			{
				return Garrora.Data.X.ResultCaching.XABaseResultCache.GetList<XASearchEngine<T>, T>(cacheID, template.reportDescriptor.XA_ObjectTypes, requiredProps, searchCriteriaFinal);
			}
		}

		#endregion

		#region Sub Searches

		/// <summary>
		/// Must be set before XObject, the custom totals or any subclass getter is read.
		/// </summary>
		internal XAmalgamationItemBase AmalgamatorItem { get; set; }

		public XBase XObject
		{
			get
			{
				return this.AmalgamatorItem.GetObject();
			}
		}

		/// <summary>
		/// Returns null for a null group or when no item maps; a group holding just one MAGIC_ALL
		/// item comes back as the same instance, unmapped.
		/// </summary>
		internal Garrora.Search.TSearchCriteriaGroup BuildMappedSearchCriteriaGroup(Type amalgamatedType, Type subType, Garrora.Search.TSearchCriteriaGroup amalgamatedGroup)
		{
			if (amalgamatedGroup != null)
			{
				if (amalgamatedGroup.Items.Count == 1 && amalgamatedGroup.Items[0] is Garrora.Search.TSearchCriteriaItem && ((Garrora.Search.TSearchCriteriaItem)amalgamatedGroup.Items[0]).Operator == Garrora.Search.eSearchOperator.MAGIC_ALL)
				{
					return amalgamatedGroup;
				}
				else
				{
					Garrora.Search.TSearchCriteriaGroup newGrp = new Garrora.Search.TSearchCriteriaGroup(amalgamatedGroup.LogicOperator);
					mapSearchItem(newGrp, amalgamatedType, subType, amalgamatedGroup);
					if (newGrp.Items.Count == 0)
					{
						return null;
					}
					else
					{
						return newGrp;
					}
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Drops items that do not map and nested groups left empty, keeping each group's logic
		/// operator; any item that is not a TSearchCriteriaItem is treated as a group. For example,
		/// (A AND (B OR C)) with only A and C mapping becomes (A AND (C)).
		/// </summary>
		protected void mapSearchItem(Garrora.Search.TSearchCriteriaGroup newGroupToAddTo, Type amalgamatedType, Type subType, Garrora.Search.TSearchCriteriaGroup group)
		{
			for (int t = 0; t < group.Items.Count; t++)
			{
				if (group.Items[t] is Garrora.Search.TSearchCriteriaItem)
				{
					Garrora.Search.TSearchCriteriaItem newSci = SubItem((Garrora.Search.TSearchCriteriaItem)group.Items[t], amalgamatedType, subType);
					if (newSci != null)
					{
						newGroupToAddTo.Items.Add(newSci);
					}
				}
				else
				{
					Garrora.Search.TSearchCriteriaGroup newGrp = new Garrora.Search.TSearchCriteriaGroup(((Garrora.Search.TSearchCriteriaGroup)group.Items[t]).LogicOperator);
					mapSearchItem(newGrp, amalgamatedType, subType, (Garrora.Search.TSearchCriteriaGroup)group.Items[t]);
					if (newGrp.Items.Count > 0)
					{
						newGroupToAddTo.Items.Add(newGrp);
					}
				}
			}
		}

		/// <summary>
		/// Scans amalgamatedType's public field constants; null means no field with an
		/// XASearchMappingAttribute for subType matched.
		/// </summary>
		private Garrora.Search.TSearchCriteriaItem SubItem(Garrora.Search.TSearchCriteriaItem sci, Type amalgamatedType, Type subType)
		{
			System.Reflection.FieldInfo[] fies = amalgamatedType.GetFields();
			if (!string.IsNullOrEmpty(sci.ClassificationTable))
			{
				foreach (var fi in fies)
				{
					string fiName = fi.GetRawConstantValue() as string;
					string[] fields = sci.Field.Split('|');
					string[] fiNames = fiName.Split('|');
					bool match = false;
					// Segment counts must agree and exceed one, and segment 0 is never compared:
					// "a|7|b" matches "c|7|b", while "a|7" matches nothing.
					if (fields.Length == fiNames.Length && fields.Length > 1)
					{
						match = true;
						for (int t = 1; t < fiNames.Length; t++)
						{
							if (fields[t] != fiNames[t])
							{
								match = false;
								break;
							}
						}
					}
					if (match)
					{
						foreach (object attObj in fi.GetCustomAttributes(true))
						{
							if (attObj is XASearchMappingAttribute && ((XASearchMappingAttribute)attObj).Type == subType)
							{
								// Classification items pass through unchanged; a match without a
								// subType mapping lets the scan try later fields.
								return sci;
							}
						}
					}
				}
				return null;
			}
			else
			{

				foreach (var fi in fies)
				{
					string fiName = fi.GetRawConstantValue() as string;
					// Plain items must match the whole name, and the first such field decides:
					// with no mapping for subType the item is dropped, and with one, only the
					// field name is replaced.
					if (sci.Field == fiName)
					{
						foreach (object attObj in fi.GetCustomAttributes(true))
						{
							if (attObj is XASearchMappingAttribute)
							{
								XASearchMappingAttribute att = (XASearchMappingAttribute)attObj;
								if (att.Type == subType)
								{
									return new Garrora.Search.TSearchCriteriaItem(att.FieldName, sci.Operator, sci.Value, sci.Value2);
								}
							}
						}
						return null;
					}
				}
			}
			return null;
		}

		#endregion

		#region IXHasCustomTotals Implementation

		#region Caching

		/// <summary>
		/// The flag lets a null result be cached too, so GetObject is asked only once per row.
		/// </summary>
		private Dictionary<string, List<XBase.CustomTotalValue>> _XObjectCustomTotals;
		private bool XObjectCustomTotals_CACHED = false;

		#endregion

		protected Dictionary<string, List<XBase.CustomTotalValue>> XObjectCustomTotals
		{
			get
			{
				if (!XObjectCustomTotals_CACHED)
				{
					_XObjectCustomTotals = AmalgamatorItem.GetObject().CustomTotals;
					XObjectCustomTotals_CACHED = true;
				}
				return _XObjectCustomTotals;
			}
		}

		/// <summary>
		/// Does nothing when the wrapped object has no total under that name. The list is stored by
		/// reference, not copied, and Dictionary.Add throws if the same row property name is added
		/// twice.
		/// </summary>
		protected void AddCustomTotal(string toplevelpropertyname, string xbaseobjectpropertyname)
		{
			if (XObjectCustomTotals != null && XObjectCustomTotals.ContainsKey(xbaseobjectpropertyname))
			{
				if (CustomTotals == null)
				{
					CustomTotals = new Dictionary<string, List<XBase.CustomTotalValue>>();
				}

				CustomTotals.Add(toplevelpropertyname, XObjectCustomTotals[xbaseobjectpropertyname]);
			}
		}

		public Dictionary<string, List<XBase.CustomTotalValue>> CustomTotals
		{
			get;
			set;
		}
		

		#endregion

		#region IDisposable

		protected bool disposed = false;

		protected virtual void DisposeSpecific()
		{

		}

		/// <summary>
		/// The flag is set before cleanup, so repeat calls return at once; base cleanup runs before
		/// the subclass's DisposeSpecific.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			_Dispose();
			DisposeSpecific();
		}

		public int IndexInList { get; internal set; }

		/// <summary>
		/// Lists shared through AddCustomTotal are cleared here, so they also show as empty through
		/// the cached dictionary before it is dropped.
		/// </summary>
		private void _Dispose()
		{
			if (CustomTotals != null)
			{
				foreach (var kv in CustomTotals)
				{
					foreach (var item in kv.Value)
					{
						item.Dispose();
					}
					kv.Value.Clear();
				}
				CustomTotals.Clear();
				CustomTotals = null;
			}
			if (_XObjectCustomTotals != null)
			{
				_XObjectCustomTotals.Clear();
				_XObjectCustomTotals = null;
			}
		}

		#endregion
	}
}
