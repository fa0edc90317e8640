/*
 * Stores reusable description texts, each with a title and a type, and saves them through the
 * TBase load and update hooks. The type is written and read as its enum name, and the
 * type-filtered list selects rows by that name. Deleting a description archives the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Garrora.Data
{
	/// <summary>
	/// Handles the 'Standard Descriptions' indexed property containing important notice text, etc.
	/// </summary>
	[SuppressMessage("ReSharper", "NotAccessedField.Local")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible")]
	[SuppressMessage("ReSharper", "ConvertPropertyToExpressionBody")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWithPrivateSetter")]
	public class TStandardDescription : TBase
	{
		#region Custom

		#region Constructors

		/// <summary>
		/// Creates a new entity of object TStandardDescription
		/// </summary>
		public TStandardDescription()
			: this(-1, eReadOptions.none)
		{ }

		/// <summary>
		/// Reads only for a positive ID; the default constructor passes -1, giving an unsaved
		/// description.
		/// </summary>
		public TStandardDescription(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			_keepHistory = false;
			if (ItemID > 0)
				ReadDatabase();
		}
		#endregion

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;

		private string _Title;
		private eStandardDescriptionType _ItemType;
		private string _Description;

		/// <summary>
		/// The database stores member names, not numbers, so renaming a member stops existing rows
		/// from parsing.
		/// </summary>
		public enum eStandardDescriptionType
		{
			UNKNOWN = 0,
			TimeItemDescription = 1,
			MiscItemDescription = 2,
			MatrialItemDescription = 3,
		};

		[DatabaseFieldName("Title")]
		public string Title
		{
			get { return _Title; }
			set
			{
				if (propertyChangeChecks(this, _Title, value, nameof(Title)))
				{
					_Title = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public eStandardDescriptionType ItemType
		{
			get { return _ItemType; }
			set
			{
				if (propertyChangeChecks(this, _ItemType, value, nameof(ItemType)))
				{
					_ItemType = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("Description")]
		public string Description
		{
			get { return _Description; }
			set
			{
				if (propertyChangeChecks(this, _Description, value, nameof(Description)))
				{
					_Description = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public static List<TStandardDescription> GetList()
		{
			string sqlText = Sql.Format("select * from {0} ",  DatabaseTableName);
			return GetList(sqlText);
		}

		/// <summary>
		/// Filters on the enum name, so MiscItemDescription matches rows whose ItemType is
		/// "MiscItemDescription".
		/// </summary>
		public static List<TStandardDescription> GetList
		(eStandardDescriptionType Type)
		{
			string sqlText = Sql.Format("select * from {0} where ItemType='{1}' {!dad}",  DatabaseTableName, Type.ToString());
			return GetList(sqlText);
		}

		/// <summary>
		/// Builds one description per row through LoadData. A negative limit means no limit, and
		/// GetListEnd runs in the finally block even when there is no reader.
		/// </summary>
		private static List<TStandardDescription> GetList(string sqlText)
		{
			TStandardDescription newTStandardDescription = new TStandardDescription();
			List<TStandardDescription> li = new List<TStandardDescription>();

			int limitNumberOfRecords = -1;
			DbContainer dbContainer = new DbContainer();

			try
			{
				dbContainer = GetListStart(sqlText);
				if (dbContainer.dataReader == null)
				{
					return li;
				}

				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					newTStandardDescription = new TStandardDescription();
					newTStandardDescription.LoadData(dbContainer.dataReader);
					li.Add(newTStandardDescription);
					if ((limitNumberOfRecords >= 0) && (count >= limitNumberOfRecords))
					{
						break;
					}

				}
			}
			finally
			{
				GetListEnd(dbContainer);
			}

			return li;
		}

		#endregion

		/// <summary>
		/// Deleting archives the row.
		/// </summary>
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Saves only when something changed or a draft is saved, writing ItemType as its name,
		/// then takes the ID and version back from DoUpdate.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList DataArray = new ArrayList();
			int versionNumber = VersionNumber;

			if (SomethingChanged | isDraft)
			{
				DataArray.Add(new columnInfo("ItemType", ItemType.ToString()));
				DataArray.Add(new columnInfo("Title", Title));
				DataArray.Add(new columnInfo("Description", Description));

				ID = DoUpdate(DataArray, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_Title = AssignValue(_Title, dr["Title"]);
				_Description = AssignValue(_Description, dr["Description"]);
				var tmp = eStandardDescriptionType.UNKNOWN.ToString();
				tmp = AssignValue(tmp, dr["ItemType"]);
				// Enum.Parse also accepts a numeric string, so "2" gives MiscItemDescription;
				// unknown text throws ArgumentException, which the catch below does not handle.
				_ItemType = (eStandardDescriptionType)Enum.Parse(typeof(eStandardDescriptionType), tmp);
			}
			catch (IndexOutOfRangeException exc)
			{
				// Only a missing column is caught and passed to MissingColumnError.
				MissingColumnError(DatabaseTableName, exc.Message);
			}
		}

		#region Database statics

		/// <summary>
		/// Looked up from the type metadata when the class is first used.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStandardDescription)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TStandardDescription)].FriendlyName;

		#endregion
	}
}
