/*
 * Wraps a SQL Server view that counts queued Job rows that are neither deleted nor archived,
 * grouped by ID and SyncGUID, and maps its Count_ID column. GetSchema declares the view for the
 * standard application on SQL Server. CreateView and DropView act only when the connection's
 * database type is SQL Server and do nothing otherwise. The parameterless overloads use the
 * current context's connection spec. Extensions adds a reflection helper for finding property
 * setters.
 */
using Garrora.Data.X.Interfaces;
using System;
using System.Collections.Generic;
using Core;

namespace Garrora.Data.X
{
	public class XVJobHasQueued : XBase, IXView
	{
		protected override String GetDatabaseTableName { get { return DatabaseTableName; } }
		/// <summary>
		/// Static so that CreateView and DropView can build their SQL from the registered view
		/// name; the instance override returns the same value.
		/// </summary>
		public static String DatabaseTableName { get { return TConst.ObjectMetadata[typeof(XVJobHasQueued)].DatabaseTable; } }

		public Data.SchemaManagement.Schemas.SchemaBase GetSchema()
		{
			return new Data.SchemaManagement.Schemas.XViewSchema<XVJobHasQueued>(new List<eDatabaseTypeRequired> { eDatabaseTypeRequired.StandardApplication }, new List<Core.eDatabaseType> { Core.eDatabaseType.SQLServer });
		}

		public override Search.TSearch GetSearchObject()
		{
			return new Search.TVJobHasQueuedSearch();
		}

		[XField("Count_ID")] public Int32 Count_ID { get; private set; }

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
		}

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem item in nonXBaseFieldItems)
			{
				switch (item.FieldName)
				{
					case ("Count_ID"):
						this.Count_ID = XAssignValue(this.Count_ID, dr[item.Ordinal]);
						break;
				}
			}
		}

        public void CreateView()
		{
			this.CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.None);
		}

		public void CreateView1(String connectionSpec, Core.eMajorFlavour majorFlavour)
		{
		}

		public void CreateView2(String connectionSpec, Core.eMajorFlavour majorFlavour)
		{
		}

        public void CreateView(String connectionSpec, Core.eMajorFlavour majorFlavour)
		{
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.SQLServer)
            {
                // Each group is one ID and SyncGUID pair, so Count_ID counts the Job rows that
                // share both values.
                Sql.Execute
                (
                    "create view " + DatabaseTableName + " as " +
                    "SELECT COUNT(ID) AS Count_ID, ID, SyncGUID " +
                    "FROM Job " +
                    "WHERE (Queued = 1) AND (Deleted = 0) AND (Archived = 0) " +
                    "GROUP BY ID, SyncGUID"
                );
            }
		}

		public void DropView()
		{ 
			this.DropView(TContext.Current.DbConfig.CurrentConnectionSpec); 
		}

		public void DropView(String connectionSpec)
		{
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.SQLServer)
            {
                Sql.Execute("drop view " + DatabaseTableName, false);
            }
		}
	}

	public static class Extensions
	{
		/// <summary>
		/// GetSetMethod(true) includes non-public setters, but for a PropertyInfo obtained through
		/// a derived type it does not return a base class's private setter. The fallback re-reads
		/// the property from its declaring type, where that setter is visible.
		/// </summary>
		public static System.Reflection.MethodInfo GetSetMethodOnDeclaringType(this System.Reflection.PropertyInfo propertyInfo)
		{
			return propertyInfo.GetSetMethod(true) ?? propertyInfo.DeclaringType.GetProperty(propertyInfo.Name).GetSetMethod(true);
		}
	}
}
