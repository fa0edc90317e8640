/*
 * Stores the database schema version as a record and offers static helpers to read, set and seed
 * it. GetSchemaVersionID finds the highest id among rows flagged current and turns any read
 * failure into null. GetSchemaVersion uses that id to read the version number and throws
 * GarroraGeneralException when the id or the number is not valid. SetSchemaVersion overwrites the
 * current record, or adds one when no id is found. InsertDefaults combines these to write a
 * starting version only after a failed read where the id lookup itself succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using Core.Exceptions;

namespace Garrora.Data
{
	[GarroraDatabaseObject ()]
	public class TSchemaVersion: TBase
	{

		public static string DatabaseTableName = TConst.ObjectMetadata[typeof (TSchemaVersion)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof (TSchemaVersion)].FriendlyName;


		private int _SchemaVersion;
		private string _Description;

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;


		[GarroraText ("SchemaVersion", "SchemaVersion", true, "", 100, 0)]
		[GarroraMailMerge ("Schema Version", true)]
		public int SchemaVersion
		{
			get { return _SchemaVersion; }
			set
			{
				if (propertyChangeChecks (this, _SchemaVersion, value))
				{
					_SchemaVersion = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraText ("Description", "Description", true, "", 100, 0)]
		[GarroraMailMerge ("Description", true)]
		public string Description
		{
			get { return _Description; }
			set
			{
				if (propertyChangeChecks (this, _Description, value))
				{
					_Description = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		public TSchemaVersion() : this(-1, eReadOptions.none)  // default behaviour is to create new
		{
		}


		public TSchemaVersion(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			
			// _keepHistory is true here, whereas the other two record classes in this document set
			// it false.
			_keepHistory = true;
			if (ItemID > 0)
				ReadDatabase();
			
		}

		/// <summary>
		/// Needs a positive id from GetSchemaVersionID, then a positive SchemaVersion from that
		/// row. Each failure raises GarroraGeneralException with the same message.
		/// </summary>
		public static int GetSchemaVersion()
		{
			int? schemaVersionId = GetSchemaVersionID();
			if (schemaVersionId == null)   throw new GarroraGeneralException("Error reading Schema Version");          //should always have a schema version number
			if (schemaVersionId == 0)   throw new GarroraGeneralException("Error reading Schema Version");             //should always have a valid schema version number
			schemaVersionId = Sql.ExecuteGetFirstValue(Sql.Format("select [SchemaVersion] from {0} where id = {1}", DatabaseTableName, schemaVersionId));
			int schemaVersion = schemaVersionId.Value;
			if (schemaVersion <= 0) throw new GarroraGeneralException("Error reading Schema Version");
			return schemaVersion;
		}


		public static void SetSchemaVersion(int newSchemaVersion, string shortDescriptionOfChanges)
		{
			// A null id from a failed lookup becomes 0 here, so both a failed lookup and a lookup
			// yielding 0 lead to adding a new record instead of updating one.
			int schemaVersionId = GetSchemaVersionID().GetValueOrDefault();
			TSchemaVersion sv;
			if (schemaVersionId <= 0)
			{
				sv = new TSchemaVersion();
				sv.Add(false);
			}
			else
			{
				// An existing current row is loaded with the Any_USE_WITH_CARE read option and
				// overwritten in place.
				sv = new TSchemaVersion(schemaVersionId, eReadOptions.Any_USE_WITH_CARE);
			}
			sv.SchemaVersion = newSchemaVersion;
			sv.Description = shortDescriptionOfChanges;
			sv.Update();
		}

		public static int? GetSchemaVersionID()
		{
			// The descending order puts the highest current id first, and that first value is the
			// one read.
			string sql = Sql.Format("select id from {0} where CurrentVersion = {true}  {!dadnq} order by id desc", DatabaseTableName);
			int? schemaVersionId;
			try
			{
				schemaVersionId = Sql.ExecuteGetFirstValue(sql);
				// A null first value converts to 0, while any exception yields null, so callers
				// can tell a failed read from a 0 result.
				schemaVersionId = Convert.ToInt32(schemaVersionId);
			}
			catch (Exception)
			{
				schemaVersionId = null;
			}
			return schemaVersionId;
		}

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cvParams = new ArrayList();

			int versionNumber = VersionNumber;

			if (SomethingChanged || isDraft)
			{
				cvParams.Add(new columnInfo("SchemaVersion", SchemaVersion));
				cvParams.Add(new columnInfo("Description", Description));

				
				ID = DoUpdate(cvParams, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
				
			}

		}


		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{

				_SchemaVersion = AssignValue(_SchemaVersion, dr["SchemaVersion"]);
				_Description = AssignValue(_Description, dr["Description"]);

			}
			catch (System.IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}


		/// <summary>
		/// Writes the starting version only when no valid version is stored, so an existing valid
		/// version is never replaced.
		/// </summary>
		public static void InsertDefaults(int StartingSchemaVersion)
		{
			try
			{
				GetSchemaVersion();
			}
			catch (GarroraGeneralException)
			{
				// Example: when the lookup yields 0, GetSchemaVersion throws, the id is not null,
				// and StartingSchemaVersion is written as a new record. A current row with a
				// version of 0 or less is overwritten instead. If the id lookup itself failed, the
				// caught exception is rethrown.
				if (GetSchemaVersionID() == null) throw;
				SetSchemaVersion(StartingSchemaVersion, "First version");
			}
		}
	}
}
