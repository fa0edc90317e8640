/*
 * Describes one selectable report field, backed by one of four sources: a reflected member, a
 * PropertyDescriptor from an action list, a classification, or only a description text. Which
 * backing field is set decides the display name returned by PropertyName and the heading returned
 * by Group. For member-backed fields, a constructor can take a list of supported aggregate
 * functions. The SUM, MAX, MIN and AVG flags and the selection methods then edit the selected
 * list. ClassificationIDForLoadAndSave and PDPropertyName keep the classification ID and
 * descriptor name as plain values, because the objects themselves are excluded from serialization.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;

using Garrora.Data;

using System.Xml.Serialization;

namespace Garrora.ReportClasses
{
	[Serializable]
	public class PropertyContainer
	{
		public enum eAggregateFunctionType : int
		{
			None,
			SUM,
			MAX,
			MIN,
			AVG
		}

		/// <summary>
		/// Date grouping levels for group-by fields, each adding one more date part than the one
		/// before.
		/// </summary>
		public enum eGroupingOption
		{
			None,
			Year,
			YearAndMonth,
			YearAndMonthAndDay
		}

		#region Private Fields

		private string _ActionListName;
		private Type _PropertyType;
		private string _ClassificationGroup;
		private string _Description;

		private string _ClassificationPropertyPrefix;

		/// <summary>
		/// Excluded from binary serialization along with _pd. After deserialization, Classification
		/// and PD read null, and PropertyName and Group fall through to their later cases.
		/// </summary>
		[NonSerialized]
		private TClassification _Classification;
		[NonSerialized]
		private PropertyDescriptor _pd;
		private MemberInfo _m;
		public string _propname;

		#endregion

		#region Public Methods

		/// <summary>
		/// MemberwiseClone copies field references, so the clone shares the supported-aggregate
		/// list and the backing objects with this instance. Only the selected list is copied, so
		/// changing one container's selection leaves the other's alone.
		/// </summary>
		public PropertyContainer Clone()
		{
			PropertyContainer pc = this.MemberwiseClone() as PropertyContainer;
			// The clone starts with the same aggregates selected as this one.
			if (_SelectedAggregateFunctions != null)
				pc._SelectedAggregateFunctions = new List<eAggregateFunctionType>(_SelectedAggregateFunctions);
			return pc;
		}

		/// <summary> For Axis, this stores an aggregate function that will be used to display x axis columns in the tableview
		/// as there can be more than one aggregate type for a property, when users choose
		/// 'as columns' in the report designer we need to know which one to use
		/// </summary>

		public eAggregateFunctionType ActualColumnAggFunction { get; set; }

		/// <summary>
		/// True only when the container was built with a non-empty supported-aggregate list. An
		/// empty list passed to the constructor still gives false.
		/// </summary>
		[XmlIgnore]
		public bool IsXAggregate
		{
			get
			{
				if (_SupportedAggregateFunctions != null && _SupportedAggregateFunctions.Count > 0)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Returns whether or not the property supports the given aggregate function.
		/// </summary>
		public bool SupportsAggregate(eAggregateFunctionType func)
		{
			if (_SupportedAggregateFunctions != null && _SupportedAggregateFunctions.Contains(func))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces the selection with funcs, dropping duplicates through
		/// AddSelectedAggregateFunction. Unlike the SUM/MAX/MIN/AVG setters, it does not check the
		/// supported list. It needs _SelectedAggregateFunctions to exist, which the shown
		/// constructors create only when supported functions are given.
		/// </summary>
		public void SetSelectedAggregateFunctions(List<eAggregateFunctionType> funcs)
		{
			_SelectedAggregateFunctions.Clear();
			foreach (eAggregateFunctionType f in funcs)
			{
				this.AddSelectedAggregateFunction(f);
			}
		}

		public void AddSelectedAggregateFunction(eAggregateFunctionType func)
		{
			if (!_SelectedAggregateFunctions.Contains(func))
			{
				_SelectedAggregateFunctions.Add(func);
			}
		}

		/// <summary>
		/// Returns the live list, so a caller's changes edit this container's selection. Containers
		/// without aggregates get a new empty list on each call.
		/// </summary>
		public List<eAggregateFunctionType> GetSelectedAggregateFunctions()
		{
			if (_SelectedAggregateFunctions != null)
			{
				return _SelectedAggregateFunctions;
			}
			return new List<eAggregateFunctionType>();
		}

		/// <summary>
		/// May be null for containers built without supported functions.
		/// </summary>
		public List<eAggregateFunctionType> GetSupportedAggregateFunctions()
		{
			return _SupportedAggregateFunctions;
		}

		#endregion

		#region Public Accessors

		/// <summary>
		/// Both aggregate lists stay null unless the member constructor received supported
		/// functions.
		/// </summary>
		[XmlIgnore]
		protected List<eAggregateFunctionType> _SelectedAggregateFunctions { get; set; }

		[XmlIgnore]
		protected List<eAggregateFunctionType> _SupportedAggregateFunctions { get; set; }

		///
		/// For aggregate fields in the reporting functionality...
		///
		[XmlIgnore]
		public bool SUM
		{
			get
			{
				if (_SelectedAggregateFunctions != null)
				{
					return _SelectedAggregateFunctions.Contains(eAggregateFunctionType.SUM);
				}
				else
				{
					return false;
				}
			}
			set
			{
				// SUM is added only when it is supported and not already selected, so this setter
				// never adds a second SUM. Setting false removes it regardless. With no selected
				// list, the setter does nothing. MAX, MIN and AVG follow the same rule.
				if (_SelectedAggregateFunctions != null)
				{
					if (value && _SupportedAggregateFunctions.Contains(eAggregateFunctionType.SUM) && !_SelectedAggregateFunctions.Contains(eAggregateFunctionType.SUM))
					{
						_SelectedAggregateFunctions.Add(eAggregateFunctionType.SUM);
					}
					else if (!value)
					{
						_SelectedAggregateFunctions.Remove(eAggregateFunctionType.SUM);
					}
				}
			}
		}
		///
		/// For aggregate fields in the reporting functionality...
		///
		[XmlIgnore]
		public bool MAX
		{
			get
			{
				if (_SelectedAggregateFunctions != null)
				{
					return _SelectedAggregateFunctions.Contains(eAggregateFunctionType.MAX);
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (_SelectedAggregateFunctions != null)
				{
					if (value && _SupportedAggregateFunctions.Contains(eAggregateFunctionType.MAX) && !_SelectedAggregateFunctions.Contains(eAggregateFunctionType.MAX))
					{
						_SelectedAggregateFunctions.Add(eAggregateFunctionType.MAX);
					}
					else if (!value)
					{
						_SelectedAggregateFunctions.Remove(eAggregateFunctionType.MAX);
					}
				}
			}
		}
		///
		/// For aggregate fields in the reporting functionality...
		///
		[XmlIgnore]
		public bool MIN
		{
			get
			{
				if (_SelectedAggregateFunctions != null)
				{
					return _SelectedAggregateFunctions.Contains(eAggregateFunctionType.MIN);
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (_SelectedAggregateFunctions != null)
				{
					if (value && _SupportedAggregateFunctions.Contains(eAggregateFunctionType.MIN) && !_SelectedAggregateFunctions.Contains(eAggregateFunctionType.MIN))
					{
						_SelectedAggregateFunctions.Add(eAggregateFunctionType.MIN);
					}
					else if (!value)
					{
						_SelectedAggregateFunctions.Remove(eAggregateFunctionType.MIN);
					}
				}
			}
		}
		///
		/// For aggregate fields in the reporting functionality...
		///
		[XmlIgnore]
		public bool AVG
		{
			get
			{
				if (_SelectedAggregateFunctions != null)
				{
					return _SelectedAggregateFunctions.Contains(eAggregateFunctionType.AVG);
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (_SelectedAggregateFunctions != null)
				{
					if (value && _SupportedAggregateFunctions.Contains(eAggregateFunctionType.AVG) && !_SelectedAggregateFunctions.Contains(eAggregateFunctionType.AVG))
					{
						_SelectedAggregateFunctions.Add(eAggregateFunctionType.AVG);
					}
					else if (!value)
					{
						_SelectedAggregateFunctions.Remove(eAggregateFunctionType.AVG);
					}
				}
			}
		}

		///
		/// For Group by fields in the reporting functionality...
		///
		[XmlIgnore]
		public eGroupingOption GroupingOption { get; set; }

		public string ActionListName
		{
			get
			{
				return _ActionListName;
			}
			set
			{
				_ActionListName = value;
			}
		}

		[XmlIgnore]
		public Type PropertyType
		{
			get
			{
				return _PropertyType;
			}
			set
			{
				_PropertyType = value;
			}
		}

		/// <summary>
		/// Picks the heading text by backing source. Descriptor-backed fields give "Action List : "
		/// plus the list name. Classification-backed fields give their group name before " User
		/// Fields", or " User Fields" alone when the group is empty. All others give " Fields", so
		/// a member-backed field lands under " Fields".
		/// </summary>
		[XmlIgnore]
		public string Group
		{
			get
			{
				if (_pd != null)
				{
					return "Action List : " + ActionListName;
				}
				else if (_Classification != null)
				{
					if (String.IsNullOrEmpty(ClassificationGroup))
						return " User Fields";
					return ClassificationGroup + " User Fields";
				}
				else
				{
					return " Fields";
				}
			}
		}

		public string ClassificationGroup
		{
			get
			{
				return _ClassificationGroup;
			}
			set
			{
				_ClassificationGroup = value;
			}
		}

		/// <summary>
		/// Can contain description text.
		/// </summary>
		public string Description
		{
			get
			{
				return _Description;
			}
			set
			{
				_Description = value;
			}
		}

		public string ClassificationPropertyPrefix
		{
			get
			{
				return _ClassificationPropertyPrefix;
			}
			set
			{
				_ClassificationPropertyPrefix = value;
			}
		}

		[XmlIgnore]
		public TClassification Classification
		{
			get
			{
				return _Classification;
			}
			set
			{
				_Classification = value;
			}
		}

		/// <summary>
		/// Set from the classification's ID by the classification constructors. Unlike
		/// Classification, it is not marked XmlIgnore, so it is written to XML.
		/// </summary>
		public int ClassificationIDForLoadAndSave { get; set; }

		/// <summary>
		/// Filled with the descriptor's name by the descriptor constructor. Like
		/// ClassificationIDForLoadAndSave, it is written to XML where PD is not.
		/// </summary>
		public string PDPropertyName { get; set; }

		[XmlIgnore]
		public PropertyDescriptor PD
		{
			get
			{
				return _pd;
			}
			set
			{
				_pd = value;
			}
		}

		[XmlIgnore]
		public MemberInfo MInfo
		{
			get
			{
				return _m;
			}
			set
			{
				_m = value;
			}
		}
		// Gets the property name encoded from the classification id.
		public string ClassificationEncodedPropertyName
		{
			get
			{
				// Empty when no classification is set; otherwise the result of
				// ClassificationUtils.EncodeClassification for the classification's ID.
				string mergePrefix = "";
				if (Classification != null)
				{
					mergePrefix = ClassificationUtils.EncodeClassification(Classification.ID);
				}
				return mergePrefix;
			}
		}

		/// <summary>
		/// The getter checks the descriptor, then the member, then the classification, then the
		/// description, and returns the first one set. The setter only stores into _propname, so
		/// assigning does not change what the getter returns.
		/// </summary>
		public string PropertyName
		{
			get
			{
				if (_pd != null)
				{
					return _pd.Name;
				}
				else if (_m != null)
				{
					return _m.Name;
				}
				else if (_Classification != null)
				{
					return _Classification.Description;
				}
				else
				{
					return _Description;
				}
			}
			set
			{
				_propname = value;
			}
		}

		public int ColumnOrder { get; set; }

		public int ColumnWidth { get; set; }

		#endregion

		#region public constructor and destructors

		/// <summary>
		/// Returns the description, not PropertyName, so a member-backed field shows its
		/// description text.
		/// </summary>
		public override string ToString()
		{
			return _Description;
		}

		/// <summary>
		/// ClassificationIDForLoadAndSave is copied only when a classification is given. No
		/// aggregate lists are created, so the SUM/MAX/MIN/AVG setters do nothing. The next two
		/// overloads add the property prefix, and then the group.
		/// </summary>
		public PropertyContainer(string description, TClassification classification)
		{
			_Description = description;
			_Classification = classification;
			if (_Classification != null)
			{
				ClassificationIDForLoadAndSave = _Classification.ID;
			}
			_PropertyType = null;
		}

		public PropertyContainer(string description, TClassification classification, string classificationPropertyPrefix)
		{
			_Description = description;
			_Classification = classification;
			if (_Classification != null)
			{
				ClassificationIDForLoadAndSave = _Classification.ID;
			}

			_PropertyType = null;
			_ClassificationPropertyPrefix = classificationPropertyPrefix;
		}

		public PropertyContainer(string description, TClassification classification, string classificationPropertyPrefix, string classificationGroup)
		{
			_Description = description;
			_Classification = classification;
			if (_Classification != null)
			{
				ClassificationIDForLoadAndSave = _Classification.ID;
			}
			_PropertyType = null;
			_ClassificationPropertyPrefix = classificationPropertyPrefix;
			_ClassificationGroup = classificationGroup;
		}

		/// <summary>
		/// Passes null, so both aggregate lists stay null for this member-backed field.
		/// </summary>
		public PropertyContainer(string description, MemberInfo memberInfo, Type propertyType) : this(description, memberInfo, propertyType, null)
		{
		}

		public PropertyContainer(string description, MemberInfo memberInfo, Type propertyType, List<eAggregateFunctionType> supportedAggregateFunctions)
		{
			_Description = description;
			_m = memberInfo;
			_PropertyType = propertyType;
			if (supportedAggregateFunctions != null)
			{
				_SupportedAggregateFunctions = supportedAggregateFunctions;
				// The selected list starts with one default: the first supported of SUM, AVG, MIN
				// and MAX, in that order. For supported {MAX, AVG}, AVG is picked. If none of the
				// four is supported, the selection stays empty.
				_SelectedAggregateFunctions = new List<eAggregateFunctionType>();
				// adding a default value
				if (supportedAggregateFunctions.Contains(eAggregateFunctionType.SUM))
				{
					_SelectedAggregateFunctions.Add(eAggregateFunctionType.SUM);
				}
				else if (supportedAggregateFunctions.Contains(eAggregateFunctionType.AVG))
				{
					_SelectedAggregateFunctions.Add(eAggregateFunctionType.AVG);
				}
				else if (supportedAggregateFunctions.Contains(eAggregateFunctionType.MIN))
				{
					_SelectedAggregateFunctions.Add(eAggregateFunctionType.MIN);
				}
				else if (supportedAggregateFunctions.Contains(eAggregateFunctionType.MAX))
				{
					_SelectedAggregateFunctions.Add(eAggregateFunctionType.MAX);
				}
			}
		}

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. Every field stays unset.
		/// </summary>
		public PropertyContainer() { }

		/// <summary>
		/// Reads pd.Name immediately, so pd must not be null. The field's Group then comes from
		/// actionListName.
		/// </summary>
		public PropertyContainer(string description, PropertyDescriptor pd, Type propertyType, string actionListName)
		{
			_Description = description;
			_pd = pd;
			PDPropertyName = _pd.Name;
			_PropertyType = propertyType;
			_ActionListName = actionListName;
		}

		#endregion

	}
}
