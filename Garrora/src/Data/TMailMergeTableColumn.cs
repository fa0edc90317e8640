/*
 * Holds the mail-merge column settings per business type: which property, for which base object,
 * whether it is shown, and in what order. InsertDefaults seeds these records by reflecting over
 * TEquipment and TContract for properties marked GarroraMailMerge, saves one record per property,
 * and then writes fixed orderings. GetList(Type) reads them back for one type, sorted by Ordering.
 * Loading and saving follow the TBase pattern, with LoadDataSpecific filling the fields and
 * UpdateSpecific sending the four columns to DoUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Linq;
using Core.Exceptions;

namespace Garrora.Data
{

	[GarroraDatabaseObject ()]
	public class TMailMergeTableColumn : TBase, IHasNotes
	{


		public TMailMergeTableColumn CloneShallow()
		{
			return (TMailMergeTableColumn) MemberwiseClone();
		}

		/// <summary>
		/// Inserts TEquipment columns, then TContract columns, and only afterwards applies the
		/// fixed orderings. Those target rows by ID, so the inserts must exist first.
		/// </summary>
		public static void InsertDefaults()
		{
			InsertDefaultsByType(typeof(TEquipment));
			InsertDefaultsByType(typeof(TContract));
			InsertDirtyOrderingWrite();
		}

		private static void InsertDefaultsByType(Type type)
		{
			// Only properties carrying GarroraMailMerge become columns, inherited attributes
			// included.
			var allEquipmentProperties = type.GetProperties().Where(o => o.GetCustomAttributes(typeof(GarroraMailMerge), true).Length > 0).ToList();
			foreach (PropertyInfo info in allEquipmentProperties)
			{
				// The attribute is fetched again here so its PropertyName and ShowByDefault values
				// can be read.
				var attribute = (GarroraMailMerge)Attribute.GetCustomAttribute(info, typeof(GarroraMailMerge));
				var columnNameToAdd = new TMailMergeTableColumn();
				// SomethingChanged is forced to true after Add. UpdateSpecific writes only when
				// something changed or for a draft, so without this flag the columns would not be
				// sent.
				columnNameToAdd.Add();
				columnNameToAdd.SomethingChanged = true;
				columnNameToAdd.PropertyName = attribute.PropertyName;
				// BaseObject drops the first character of the type name, so TEquipment becomes
				// Equipment. GetList(Type) strips names the same way to find these rows.
				columnNameToAdd.BaseObject = type.Name.Remove(0, 1);
				columnNameToAdd.DisplayColumn = attribute.ShowByDefault;
				columnNameToAdd.Update();
			}
		}

		/// <summary>
		/// Sets Ordering on rows chosen by fixed IDs, in two runs that each restart at 0. Rows with
		/// any other ID keep the Ordering they were inserted with.
		/// </summary>
		private static void InsertDirtyOrderingWrite()
		{
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 0 WHERE ID = 1"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 1 WHERE ID = 5"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 2 WHERE ID = 2"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 3 WHERE ID = 3"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 4 WHERE ID = 4"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 5\t WHERE ID = 6"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 6\t WHERE ID = 7"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 0\t WHERE ID = 10"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 1\t WHERE ID = 11"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 2\t WHERE ID = 13"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 3\t WHERE ID = 12"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 4\t WHERE ID = 8"));
			Sql.Execute(Sql.Format("update [MailMergeTableColumn] SET Ordering = 5\t WHERE ID = 9"));
		}

		/// <summary>
		/// Only this object's own change flag counts; nothing nested is checked.
		/// </summary>
		public override bool SomethingChangedDeep
		{
			get
			{
				var isDirty = false;
				if (SomethingChanged)
				{
					isDirty = true;
				}


				return isDirty;
			}
		}

		public override TBase Root => FindRoot(typeof(TMailMergeTableColumn));


		public static List<TMailMergeTableColumn> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

		/// <summary>
		/// Example: typeof(TContract) yields Contract, with any single quote doubled so the name
		/// stays a single SQL string literal. Rows whose property is CompanyID are excluded, and
		/// the rest come back sorted by Ordering.
		/// </summary>
		public static List<TMailMergeTableColumn> GetList(Type type)
		{
			var objectType = type.Name.Remove(0, 1).Replace("'", "''");
			return GetList(Sql.Format("select * from {0} where BaseObject = '{1}' AND PropertyName != 'CompanyID' Order by Ordering", DatabaseTableName, objectType));
		}


		public static string DatabaseTableName = TConst.ObjectMetadata[typeof (TMailMergeTableColumn)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof (TMailMergeTableColumn)].FriendlyName;

    private string _PropertyName;
		private string _BaseObject;
		private bool _DisplayColumn;
		private int _Ordering;

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;


		[GarroraListField ("PropertyName", "PropertyName", true, 0, 100, 0, "1")]
		[GarroraMailMerge("Property Name", "Property Name", false, true)]
		public string PropertyName
		{
			get { return _PropertyName; }
			set
			{
				if (propertyChangeChecks (this, _PropertyName, value))
				{
					_PropertyName = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("BaseObject", "BaseObject", true, 0, 100, 0, "1")]
		[GarroraMailMerge("Base Object", "Base Object", false, true)]
		public string BaseObject
		{
			get { return _BaseObject; }
			set
			{
				if (propertyChangeChecks (this, _BaseObject, value))
				{
					_BaseObject = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraBoolean ("DisplayColumn", "DisplayColumn", true, false, "")]
		[GarroraMailMerge("Display Column", "Display Column", false, true)]
		public bool DisplayColumn
		{
			get { return _DisplayColumn; }
			set
			{
				if (propertyChangeChecks (this, _DisplayColumn, value))
				{
					_DisplayColumn = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("Ordering", "Ordering", true, 0, 100, 0, "1")]
		[GarroraMailMerge("Ordering", "Ordering", false, true)]
		public int Ordering
		{
			get { return _Ordering; }
			set
			{
				if (propertyChangeChecks (this, _Ordering, value))
				{
					_Ordering = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		public TMailMergeTableColumn() : this(-1, eReadOptions.none)  // default behaviour is to create new
		{
		}


		public TMailMergeTableColumn(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			
			_keepHistory = false;
			// Locking is switched off for this type, and no history is kept.
			UseLockingForThisObject = false;
			if (ItemID > 0)
				ReadDatabase();
			
		}
		/// <summary>
		/// limitIt of -1 disables the row cap, a null reader gives an empty list, and GetListEnd
		/// runs in every case. Unlike the goods-inward list, no parent is assigned.
		/// </summary>
		private static List<TMailMergeTableColumn> GetList(string sqlText)
		{
			TMailMergeTableColumn tempTMailMergeTableColumn = new TMailMergeTableColumn();
			List<TMailMergeTableColumn> TMailMergeTableColumnList = new List<TMailMergeTableColumn>();
			DbContainer d = new DbContainer();
			int limitIt = -1;
			try
			{
				d = GetListStart(sqlText, null);
				if (d.dataReader == null)
					return TMailMergeTableColumnList;
				int getCount = 0;
				while (d.dataReader.Read())
				{
					getCount ++;
					tempTMailMergeTableColumn = new TMailMergeTableColumn();
					tempTMailMergeTableColumn.LoadData(d.dataReader, false);
					TMailMergeTableColumnList.Add(tempTMailMergeTableColumn);
					if ((limitIt >= 0) && (getCount >= limitIt))
						break;
				}
				
			}
			finally
			{
				GetListEnd(d, null);
			}
			return TMailMergeTableColumnList;
		}

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// The four columns are written only when something changed or for a draft. ID and
		/// VersionNumber come back from DoUpdate.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cvParams = new ArrayList();

			int versionNumber = VersionNumber;

			if (SomethingChanged || isDraft)
			{
				cvParams.Add(new columnInfo("PropertyName", PropertyName));
				cvParams.Add(new columnInfo("BaseObject", BaseObject));
				cvParams.Add(new columnInfo("DisplayColumn", DisplayColumn));
				cvParams.Add(new columnInfo("Ordering", Ordering));

				
				ID = DoUpdate(cvParams, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
				
			}

		}


		/// <summary>
		/// A missing column turns the reader's IndexOutOfRangeException into MissingColumnError for
		/// this table.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{

				_PropertyName = AssignValue(_PropertyName, dr["PropertyName"]);
				_BaseObject = AssignValue(_BaseObject, dr["BaseObject"]);
				_DisplayColumn = AssignValue(_DisplayColumn, dr["DisplayColumn"]);
				_Ordering = AssignValue(_Ordering, dr["Ordering"]);

			}
			catch (System.IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}
	}
}
