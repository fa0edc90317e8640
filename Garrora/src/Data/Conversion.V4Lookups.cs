/*
 * Copies rows from the v3 connection into the v4 connection, and supplies the lookups that turn v3
 * keys into v4 keys during that copy. Each import method sets the shared TContext connection spec
 * to v3 to count the rows and open a reader, then switches the spec to v4 before the loop. Builder
 * writes, TLinker creation and lookups therefore run against v4 while the already-open reader
 * walks the v3 rows. Most lookups query dataConversionlookup by oldid, oldtable and v4table, and
 * GetValueOrDefault turns a null first value into 0. Progress goes to the optional _callback, and
 * each reader's connection is closed in a finally block.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
    public partial class Conversion
    {
		/// <summary>
		/// For every row of jobsheettojobsheetlink, maps Job1ID and Job2ID to v4 job ids and
		/// constructs a TLinker between the two Job rows with reason JobJob. The new TLinker is not
		/// stored, so the loop depends on construction alone.
		/// </summary>
		public void ImportJobToJobLinks()
		{
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
			// The count and the reader below are both created while this v3 spec is current.
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;
			DbDataReader dr;

			int counter = 0;
			// This count is only the progress denominator passed to _callback. If the query
			// returned null, Nullable.Value would throw InvalidOperationException before any row
			// is read.
			int total = Sql.ExecuteGetFirstValue("select count(*) from jobitems").Value;
			// The callback fires once with counter 0 to announce the stage before the first row.
			if (this._callback != null)
				this._callback(counter, total, "Jobsheet to jobsheet links");
			string qry = "select * from jobsheettojobsheetlink ";
			// _cn is passed by ref so the helper can hand back the connection it opened. Closing
			// it in finally releases that connection even when a lookup or a TLinker throws
			// partway through the loop.
			DbConnection _cn = null;
			dr = Sql.ExecuteSQLGetDR(ref _cn, qry);
			try
			{
				// The spec is switched only after the reader is open, so every query made inside
				// the loop goes to v4.
				TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
				while (dr.Read())
				{
					// counter is incremented before the modulo test, so the first report comes on
					// row ModCounter rather than row 0. If ModCounter were 50, reports would come
					// on rows 50, 100, 150 and so on. A ModCounter of 0 would throw
					// DivideByZeroException.
					if (++counter % ModCounter == 0) //no point checking too often!
					{
						if (this._callback != null)
							this._callback(counter, total, ("job link: " + GetValue(dr, "ID")));
					}
					int v3id = GetValueI(dr, "ID");
					int job1ID = GetValueI(dr, "Job1ID");
					int job2ID = GetValueI(dr, "Job2ID");

					// A v3 job with no jobmain mapping yields 0 here, and that 0 is passed to
					// TLinker as is.
					var v4JobID1 = this.GetV4JobIDFromV3JobID(job1ID);
					var v4JobID2 = this.GetV4JobIDFromV3JobID(job2ID);
					new TLinker(TJob.DatabaseTableName, v4JobID1, TJob.DatabaseTableName, v4JobID2, TLinker.eLinkReason.JobJob);
				}
			}
			finally
			{
				if (_cn != null)
					_cn.Close();
			}
		}

		/// <summary>
		/// Runs on v4 and rewrites each job's Total and Cost from its JobItem rows, using two
		/// UPDATE statements per job. Total is the sum of the items' Total plus Callout plus
		/// Carriage; for items of 10 and 25 with Callout 5 and Carriage 3, Total becomes 43.
		/// </summary>
		public void PostProcessJobs()
		{
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
			var jobList = TJob.GetList();
			foreach (var job in jobList)
			{
				// The statement form is chosen by DatabaseType. Only the SQL Server form wraps the
				// item SUM in IsNull, so a job with no items gets 0 + Callout + Carriage.
				if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
				{
					//only SQL 2005 and above. 
					Sql.Execute(Sql.Format("update Job Set Total = ((select IsNull(SUM([JobItem].[Total]), 0) from JobItem where JobID = {0}) + Job.Callout + Job.Carriage) where id={0};", job.ID));
				}
				else
				{
					//Legacy ADO. 
					Sql.Execute(Sql.Format("update Job Set Total = ((Select SUM([JobItem].[Total]) from JobItem where JobID = {0}) + Job.Callout + Job.Carriage) where id={0};", job.ID));
				}
				// Cost is the sum of the items' CostTotal alone, with no Callout or Carriage
				// added. For items costing 4 and 6, Cost is 10.
				Sql.Execute(Sql.Format("update Job Set Cost = ((select SUM([JobItem].[CostTotal]) from JobItem where JobID = {0})) where id={0};", job.ID));
			}
		}

		public void ImportStandardFaults()
		{
			// Passing 0 selects the unlimited query, because the overload applies a TOP only when
			// maxToImport is above 0.
			this.ImportStandardFaults(0); //convert all
		}

		/// <summary>
		/// Turns each JobDescriptions row into a Job marked IsTemplate. JobNumber is 0, JobTitle
		/// becomes Title, ShortCode becomes JobRef, and JobDescription and Notes go into the two
		/// HTML fields. RunConversion receives the source table name and the v3 id together with
		/// these values.
		/// </summary>
		public void ImportStandardFaults(int maxToImport)
		{
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;
			DbDataReader dr;

			int counter = 0;
			// The count covers the whole table even when maxToImport limits the query, so with a
			// limit the reported counter stops short of total.
			int total = Sql.ExecuteGetFirstValue("select count(*) from JobDescriptions").Value;
			if (this._callback != null)
				this._callback(counter, total, "Job Engineer");
			string qry = "";
			// A positive limit produces a TOP query; for example, 25 gives "select top 25 * from
			// JobDescriptions ". Zero or a negative value reads every row.
			if (maxToImport > 0)
				qry = string.Format("select top {0} * from JobDescriptions ", maxToImport);
			else
				qry = "select * from JobDescriptions ";
			DbConnection _cn = null;
			dr = Sql.ExecuteSQLGetDR(ref _cn, qry);
			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
				while (dr.Read())
				{
					if (++counter % ModCounter == 0)
					{
						if (this._callback != null)
							this._callback(counter, total, ("Job Standard Faults: " + GetValue(dr, "ID")));
					}
					int v3id = GetValueI(dr, "ID");

					Builder b = new Builder(dr, "Job");
					//Builder requires schema. 

					b.AddValue("JobNumber", 0);
					b.AddValue("Title", GetValue(dr, "JobTitle"));
					b.AddValue("JobRef", GetValue(dr, "ShortCode"));
					b.AddValue("IsTemplate", true);
					// A fresh GUID per row gives each template its own TemplateGUID, even when two
					// source rows share the same text.
					b.AddValue("TemplateGUID", Guid.NewGuid().ToString());
					b.AddValue("Description_HTML", GetValue(dr, "JobDescription"));
					b.AddValue("ActualWorkDone_HTML", GetValue(dr, "Notes"));

					b.RunConversion("jobdescriptions", v3id);
				}
			}
			finally
			{
				if (_cn != null)
					_cn.Close();
			}
		}

		public void ImportJobEngineer()
		{
			this.ImportJobEngineer(0); //convert all
		}

		/// <summary>
		/// Turns each JobEngineer row into an EngineerPlanning row. The row is attached to the v4
		/// job through ForeignID and ForeignTable, its ContactID comes from mapping the v3 staff
		/// id, and StartDate, EndDate and AllDay are paired with source columns.
		/// </summary>
		public void ImportJobEngineer(int maxToImport)
		{
			// As in the other imports, the spec ends on v3 for the count and the reader, and is
			// moved back to v4 inside the try.
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;
			DbDataReader dr;

			int counter = 0;
			int total = Sql.ExecuteGetFirstValue("select count(*) from JobEngineer").Value;
			if (this._callback != null)
				this._callback(counter, total, "Job Engineer");
			string qry = "";
			if (maxToImport > 0)
				qry = string.Format("select top {0} * from JobEngineer ", maxToImport);
			else
				qry = "select * from JobEngineer ";
			DbConnection _cn = null;
			dr = Sql.ExecuteSQLGetDR(ref _cn, qry);
			try
			{ 
				TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
				while (dr.Read())
				{
					if (++counter % ModCounter == 0)
					{
						if (this._callback != null)
							this._callback(counter, total, ("Job Engineer: " + GetValue(dr, "ID")));
					}
					int v3id = GetValueI(dr, "ID");
					int jobID = GetValueI(dr, "jobid");
					int engineerID = GetValueI(dr, "engineerid"); //V3 StaffID

					// Both lookups return 0 when no mapping row exists. A job or engineer that has
					// not been imported yet therefore produces ForeignID 0 or ContactID 0 rather
					// than an error.
					int v4JobID = this.GetV4JobIDFromV3JobID(jobID);
					int v4engineerID = this.GetV4ContactIDFromV3StaffID(engineerID);

					Builder b = new Builder(dr, "EngineerPlanning");
					//Builder requires schema. 

					b.AddValue("ForeignID", v4JobID);
					b.AddValue("ForeignTable", TJob.DatabaseTableName);
					b.AddValue("ContactID", v4engineerID);
					// Unlike AddValue, AddColumn pairs two column names instead of supplying a
					// value.
					b.AddColumn("StartDate", "EstStart");
					b.AddColumn("EndDate", "EstEnd");
					b.AddColumn("AllDay", "AllDay");

					b.RunConversion("jobengineer", v3id);
				}
			}
			finally
			{
				if (_cn != null)
					_cn.Close();
			}
		}

		/// <summary>
		/// Invokes mi with no arguments, using the Type object as the target, which reflection
		/// ignores for a static method. Any IEnumerable result is cast element by element to TBase,
		/// and an element that is not a TBase throws InvalidCastException. A null mi, a null result
		/// or a result that is not enumerable gives an empty list.
		/// </summary>
		public List<TBase> Test(MethodInfo mi, Type baseObject)
		{
			List<TBase> data = new List<TBase>();
			if (mi != null)
			{
				//get value
				object o = mi.Invoke(baseObject, null);

				if (o != null && o is System.Collections.IEnumerable)
				{
					data.AddRange(((System.Collections.IEnumerable)o).Cast<TBase>());
				}
			}

			return data;
		}

        /// <summary>
        /// Removes every single quote from the text, so "it's" becomes "its". A null argument
        /// throws NullReferenceException.
        /// </summary>
        public static string CleanInsertHTML(string html) 
        {
            html = html.Replace("'", "");
            return html;
        }
        /// <summary>
        /// Loads the full list from the type's GetList and returns the first TBase whose V3ID
        /// equals v3Value, or null when none matches. Each call loads the whole list again.
        /// </summary>
        public TBase GenericV4ObjectLookup(Type baseObject, int v3Value)
        {
            List<TBase> data = new List<TBase>();

			try
			{
				// GetMethod throws AmbiguousMatchException when the type exposes more than one
				// public GetList. The catch then falls back to the parameterless ones.
				MethodInfo mi = baseObject.GetMethod("GetList");
				data = Test(mi, baseObject);
			}
			catch (AmbiguousMatchException)
			{
				var methodInfo = baseObject.GetMethods().Where(m => m.Name == "GetList" && m.GetParameters().Length == 0);
				// data is replaced on each pass, so if several parameterless GetList methods
				// match, the last one enumerated decides the list that is searched.
				foreach (var mi in methodInfo)
				{
					data = Test(mi, baseObject);
				}
			}

			return data.Find(delegate(TBase cValues) { return cValues.V3ID == v3Value; });
        }

        /// <summary>
        /// Same search, but both V3ID and V3Table must match, and the string comparison is ordinal
        /// and case-sensitive. GetMethod is not wrapped here, so an AmbiguousMatchException from
        /// overloaded GetList methods reaches the caller.
        /// </summary>
        public TBase GenericV4ObjectLookup(Type baseObject, int v3Value, string v3Table)
        {
            List<TBase> data = new List<TBase>();

            MethodInfo mi = baseObject.GetMethod("GetList");
            if (mi != null)
            {
                //get value
                object o = mi.Invoke(baseObject, null);

                if (o != null && o is System.Collections.IEnumerable)
                {
                    data.AddRange(((System.Collections.IEnumerable)o).Cast<TBase>());
                }
            }

			return data.Find(delegate(TBase cValues) { return cValues.V3ID == v3Value && cValues.V3Table == v3Table; });

        }

		/// <summary>
		/// Takes the year, month and day from datePart and the hour, minute and second from
		/// timePart. Milliseconds are dropped and the Kind is Unspecified. A timePart of
		/// 14:30:05.750 on any day yields datePart's date at 14:30:05.
		/// </summary>
		public static DateTime CombineV3DateTime(DateTime datePart, DateTime timePart)
		{
			return new DateTime(datePart.Year, datePart.Month, datePart.Day, timePart.Hour, timePart.Minute, timePart.Second);
		}

        /// <summary>
        /// Loads every classification and returns the first one matching V3ID, V3Table and
        /// ParentID, or null. Requiring ParentID keeps apart rows that share a v3 id but sit under
        /// different roots.
        /// </summary>
        public TClassification V4ClassificationObjectLookUp(int v3ID, string v3Table, int rootParentID)
        {
            var data = TClassification.GetList();

            return data.Find(delegate(TClassification values) { return values.V3ID == v3ID && values.V3Table == v3Table && values.ParentID == rootParentID; });

        }

        private void UpdateAddressGrouping()
        {
            // Each address whose grouping is null is grouped under its own id, so it forms a group
            // of one. Addresses that already have a grouping are left alone.
            Sql.Execute("update [Address] set [grouping] = [id] where [grouping] is null");
        }

        public static void AddContactItem(DbDataReader dr, int id, string table, eContactMethod type, string value, int v3id, string v3Table)
        {
            // Forwards with false for defaultAddress.
            AddContactItem(dr, id, table, type, value, v3id, v3Table, false);
        }

        public static void AddContactItem(DbDataReader dr, int id, string table, eContactMethod type, string value, int v3id, string v3Table, Boolean defaultAddress)
        {
            // Forwards with an empty value2.
            AddContactItem(dr, id, table, type, value, "", v3id, v3Table, false);
        }

        /// <param name="value2">This is only used by Instruments currently, hence only schematised for that. </param>
        public static void AddContactItem(DbDataReader dr, int id, string table, eContactMethod type, string value , string value2, int v3id, string v3Table, Boolean defaultAddress)
        {
            // Writes one ContactItem for a contact value attached to the row id in table, and
            // hands v3Table and v3id to RunConversion so the written row comes from the caller's
            // source row.
            Builder b = new Builder(dr, "ContactItem");
            // The check lowercases the name first, so "Address" or "AddressLink" both route id
            // into ForeignGrouping instead of ForeignID.
            if (table.ToLower().Contains("address"))
                b.AddValue("ForeignGrouping", id); //this table has no foreignID, set the schematisation table to this. 
            else
                b.AddValue("ForeignID", id);
            b.AddValue("ForeignTable", table);
            b.AddValue("GUID", Guid.NewGuid().ToString());
            // ContactType holds the enum member name, for example "Email", while Description below
            // holds the display text.
            b.AddValue("ContactType", type.ToString());
            // Values longer than 200 characters are cut to their first 199; a value of exactly 200
            // characters is kept whole. A 250-character value is stored as 199 characters. A null
            // value throws at the Length check.
            if (value.Length > 200)
                value = value.Substring(0, 199);
            b.AddValue("Value", value);
            b.AddValue("Value2", value2);

            // Any eContactMethod not listed in the switch keeps the description "Unknown".
            string desc = "Unknown";
            switch (type)
            {
                case eContactMethod.Email: desc = "E-mail"; break;
                case eContactMethod.Fax: desc = "Fax"; break;
                case eContactMethod.Mobile: desc = "Mobile"; break;
                case eContactMethod.Telephone: desc = "Telephone"; break;
                case eContactMethod.URL: desc = "Web"; break;
            }
            b.AddValue("Description", desc);
            b.AddValue("Default", defaultAddress);//we can't tell from source data, whether the address is default. 

            b.RunConversion(v3Table, v3id);
        }

        private void AddNotes(int foreignID, string foreignTable, string notes)
        {
            // Overload chain: with no v3 source, the table is empty and the id is 0; the next
            // overloads add an empty propertyname and then the Note type.
            AddNotes(foreignID, foreignTable, notes, "", 0);
        }
        private void AddNotes(int foreignID, string foreignTable, string notes, string v3Table, int v3id)
        {
            AddNotes(foreignID, foreignTable, notes, v3Table, v3id, "");
        }

        /// <summary>
        /// Add standard notes and schematised notes. 
        /// </summary>
        /// <param name="propertyname">Table.propertyname (e.g. address.fax)</param>
        private void AddNotes(int foreignID, string foreignTable, string notes, string v3Table, int v3id, string propertyname)
        {
            AddNotes(foreignID, foreignTable, notes, v3Table, v3id, propertyname, TNote.eNoteType.Note);
        }
        /// <summary>
        /// Writes a Note only when notes is not null; an empty string still produces a row.
        /// Notes_PlainText starts empty. When ConvertNotes is set, the new v4 id and the HTML are
        /// queued on NotesProcessor as a TNoteContainer.
        /// </summary>
        private void AddNotes(int foreignID, string foreignTable, string notes, string v3Table, int v3id, string propertyname, TNote.eNoteType v4NoteType)
        {
            if (notes != null)
            {
                Builder builder = new Builder("Note");
                builder.AddValue("ForeignID", foreignID);
				builder.AddValue("ForeignTable", foreignTable);
				// Notes on address rows also get ForeignGrouping set to the same id, as well as
				// ForeignID.
				if (foreignTable == TAddress.DatabaseTableName)
				{
                    builder.AddValue("ForeignGrouping", foreignID);
                }
                builder.AddValue("Notes_HTML", notes);
                builder.AddValue("Notes_PlainText", "");
                builder.AddValue("PropertyName", propertyname);
                builder.AddValue("NoteType", (int)v4NoteType);
                int v4id = builder.RunConversion(v3Table, v3id);
                if (this.ConvertNotes)
                {
                    TNoteContainer n = new TNoteContainer(v4id, notes);
                    Conversion.NotesProcessor.AddNote(n);
                }
            }
        }

        /// <summary>
        /// Strips spaces, commas, full stops, line feeds and carriage returns, and returns "" for
        /// null. "12 High St.,\r\n" becomes "12HighSt". Tabs and other punctuation are kept.
        /// </summary>
        private string RemoveAllFormatting(string s)
        {
            if (s == null)
                return "";

            return s.Replace(" ", "").Replace(",", "").Replace(".", "").Replace("\n", "").Replace("\r", "");
        }

        /// <summary>
        /// Reads the table's own v3ID column instead of dataConversionlookup. The table name is put
        /// into the query exactly as given.
        /// </summary>
        public int GetV4IDFromV3ID(string v3TableName, int v3id)
        {
            return Sql.ExecuteGetFirstValue("select ID from " + v3TableName + " where v3ID = " + v3id.ToString()).GetValueOrDefault();
        }

        /// <summary>
        /// For v3id 7 this runs "select v4ID from dataConversionlookup where oldid = 7 and oldtable
        /// = 'ProductCats' and v4table = '" plus the product category table name. The lookups below
        /// follow the same pattern with other table pairs.
        /// </summary>
        private int GetV4ProductCategoryIDFromV3Category(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "ProductCats" + "' and v4table = '" + TProductCategory.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private DateTime GetV4ProjectDate(int projectID)
        {
            return Sql.ExecuteSQLGetFirstValueDateTime("select ProjectDate from Project where id = " + projectID.ToString());
        }

        private DateTime GetV4QuoteDate(int quoteID)
        {
            return Sql.ExecuteSQLGetFirstValueDateTime("select QuoteDate from Quote where id = " + quoteID.ToString());
        }

        /// <summary>
        /// The same JCMain id can map to both a Project and a Quote; the v4table filter is what
        /// separates this lookup from the quote one below.
        /// </summary>
        private int GetV4ProjectIDFromV3JobCostID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "JCMain" + "' and v4table = '" + TProject.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4QuoteIDFromV3JobCostID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "JCMain" + "' and v4table = '" + TQuote.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private static int GetV4ProductDIDFromV3ProductID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "Products" + "' and v4table = '" + TProduct.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4ContactIDFromV3StaffID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = 'staff' and v4table = '" + TContact.DatabaseTableName + "'").GetValueOrDefault();
        }

        private int GetV4InvoiceIDFromV3InvoiceID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "invmain" + "' and v4table = '" + TInvoice.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4CreditIDFromV3CreditID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "creditmain" + "' and v4table = '" + TCredit.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4CreditItemIDFromV3CreditItemID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "creditdetails" + "' and v4table = '" + TCreditItem.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4InvoiceItemIDFromV3InvoiceItemID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "invdetails" + "' and v4table = '" + TInvoiceItem.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4RecurringItemIDFromV3ScheduleID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "InvSchedule" + "' and v4table = '" + TRecurringItem.DatabaseTableName + "' ").GetValueOrDefault();
        }

        /// <summary>
        /// Invoice templates map to the same v4 invoice table as invmain; only oldtable keeps the
        /// two kinds apart.
        /// </summary>
        private int GetV4InvoiceIDFromV3InvoiceTemplateID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "invmaintemplate" + "' and v4table = '" + TInvoice.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4POIDFromV3POID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "pomain" + "' and v4table = '" + TPurchaseOrder.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4POItemIDFromV3POItemID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "podetails" + "' and v4table = '" + TPurchaseOrderItem.DatabaseTableName + "' ").GetValueOrDefault();
        }

        /// <summary>
        /// The argument is matched against PurchaseOrder.id. A null prefix comes back as "".
        /// </summary>
        private string GetV4POPrefixFromV4POItemID(int v4id)
        {
            return Sql.ExecuteSQLGetFirstValueS("select Prefix from PurchaseOrder where id = " + v4id + " ") ?? "";
        }
        private int GetV4PONumberFromV4POItemID(int v4id)
        {
            // Reads PurchaseOrder.PONumber for that id, giving 0 when there is no row.
            return Sql.ExecuteGetFirstValue("select PONumber from PurchaseOrder where id = " + v4id + " ").GetValueOrDefault();

        }
        /// <summary>
        /// Both table names have their quotes doubled, and v4table is wrapped in square brackets
        /// inside the literal. The stored v4table must therefore include the brackets to match;
        /// passing "Job" matches only '[Job]'.
        /// </summary>
        private int GetV4GenericIDFromV3GenericID(int v3id, string v3table, string v4table)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + (v3table ?? "").Replace("'", "''") + "' and v4table = '[" + (v4table ?? "").Replace("'", "''") + "]' ").GetValueOrDefault();
        }

        private int GetV4SOItemIDFromV3SOItemID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "sodetails" + "' and v4table = '" + TSalesOrderItem.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4SOIDFromV3SOID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "somain" + "' and v4table = '" + TSalesOrder.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4EquipmentIDFromV3EquipmentID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "equipment" + "' and v4table = '" + TEquipment.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4JobItemIDFromV3JobItemID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "jobitems" + "' and v4table = '" + TJobItem.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4JobIDFromV3JobID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "jobmain" + "' and v4table = '" + TJob.DatabaseTableName + "' ").GetValueOrDefault();
        }

		private int GetV4JobIDFromV3JobNo(int v3JobNo)
		{
			// Matches on the v4 job's jobnumber column rather than on dataConversionlookup.
			return Sql.ExecuteGetFirstValue(Sql.Format("select ID from job where jobnumber={0}", v3JobNo)).GetValueOrDefault();
		}

		/// <summary>
		/// Returns the oldid itself, so the result equals v3id when a
		/// VehicleFuelTypes-to-classification mapping exists, and 0 when it does not.
		/// </summary>
		private int TestClassID(int v3id)
		{
			return Sql.ExecuteGetFirstValue("select oldid from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "VehicleFuelTypes" + "' and v4table = '" + TClassification.DatabaseTableName + "' ").GetValueOrDefault();
		}

        /// <summary>
        /// Get concatenated address from address Link ID, 
        /// </summary>
        private string GetConcatedAddressFromAddressLinkID(int v4AddressID)
        {
            // Resolves the addresslink row to its addressid first. A missing link gives 0, which
            // is then passed on as the address id.
            int v4RealAddressID = Garrora.Data.Sql.ExecuteGetFirstValue("select addressid from addresslink where id = " + v4AddressID).GetValueOrDefault();
            
            return GetConcatedAddressFromAddressID(v4RealAddressID);
        }
        
        /// <summary>
        /// Get concatenated address from address ID, 
        /// This assumes the address ID passed in is a real Address ID (not an addresslinkID). 
        /// </summary>
        private string GetConcatedAddressFromAddressID(int v4AddressID)
        {
            // Joins the non-empty address lines in a fixed order, each followed by \r\n, so a
            // trailing \r\n remains. "1 Main St", "Springfield" and "AB1 2CD" give "1 Main
            // St\r\nSpringfield\r\nAB1 2CD\r\n". With no row, or only empty fields, the result is
            // "".
            string newAddress = "";
            DbConnection _cn = null;
            DbDataReader dr = Garrora.Data.Sql.ExecuteSQLGetDR(ref _cn, "select line1, line2, line3, town, county, postcode from address where id = " + v4AddressID);
            try
            {
                if ((dr != null) && (dr.Read()))
                {
                    string line1, line2, line3, town, county, postcode 
                        = "";
                    // ?? "" makes null columns behave like empty ones in the checks below.
                    line1 = GetValue(dr, "line1") ?? "";
                    line2 = GetValue(dr, "line2") ?? "";
                    line3 = GetValue(dr, "line3") ?? "";
                    town = GetValue(dr, "town") ?? "";
                    county = GetValue(dr, "county") ?? "";
                    postcode = GetValue(dr, "postcode") ?? "";

                    if (line1 != "")
                        newAddress += line1 + "\r\n";
                    if (line2 != "")
                        newAddress += line2 + "\r\n";
                    if (line3 != "")
                        newAddress += line3 + "\r\n";
                    if (town != "")
                        newAddress += town + "\r\n";
                    if (county != "")
                        newAddress += county + "\r\n";
                    if (postcode != "")
                        newAddress += postcode + "\r\n";
                }
            }
            finally
            {
                // Errors raised while closing are swallowed, so they cannot replace the built
                // address or an exception thrown inside the try.
                try
                {
                    if (_cn != null)
                        _cn.Close();
                }
                catch
                {
                }
            }
            return newAddress;
        }

        private int GetV4AddressLinkIDFromV3CustID(int v3id)
        {
            // This is the same query as GetV4AddressIDFromV3CustID, so the two methods return the
            // same value.
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "cust" + "' and v4table = '" + TAddress.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4ContractIDFromV4ContractItem(int v3id)
        {
            // The argument is matched against ContractItem.id, and the row's ContractID is
            // returned.
            return Sql.ExecuteGetFirstValue("select ContractID from ContractItem where id = " + v3id).GetValueOrDefault();
        }
        private int GetV4ContractVisitIDFromv3ContractVisitID(int v3id)
        {
            // There is no v4table filter here; if several rows share the oldid and oldtable, the
            // first row the query returns decides the result.
            return Sql.ExecuteGetFirstValue(Sql.Format("select v4id from dataconversionlookup where oldid = {0} and oldtable = '{1}'", v3id, "PWDetails")).GetValueOrDefault();
        }

        private int GetV4IDFromV3GUID(string v3GUID)
        {
            // Looks up by oldguid alone. Quotes are doubled, and null is treated as ''.
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldguid = '" + (v3GUID ?? "").Replace("'", "''") + "'").GetValueOrDefault();
        }

        private int GetV4InvoiceAddressLinkIDFromV3CustID(int v3id)
        {
            // The invoice-specific 'cust (inv)' mapping is tried first. When it returns 0, the
            // plain 'cust' mapping is used instead, so a customer without a separate invoice
            // address falls back to its main one.
            int v4id = Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "cust (inv)" + "' and v4table = '" + TAddress.DatabaseTableName + "' ").GetValueOrDefault();
            if (v4id == 0)
            {
                v4id = GetV4AddressLinkIDFromV3CustID(v3id);
            }

            return v4id;
        }

        private int GetV4AddressLinkIDFromV3BranchID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "custbranches" + "' and v4table = '" + TAddress.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private decimal GetV4ExchangeRateFromV4CurrencyID(int v4id)
        {
            // The value is read directly from the reader so that a fractional exchange rate is
            // kept; a missing currency or null rate gives 0.
            decimal rate = 0;
            DbConnection _cn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref _cn, "select ExchangeRate from [Currency] where id = " + v4id);
            try
            {
                if ((dr != null) && dr.Read() && !dr.IsDBNull(0))
                    rate = Convert.ToDecimal(dr.GetValue(0));
            }
            finally
            {
                if (_cn != null)
                    _cn.Close();
            }
            return rate;
        }

        private int GetV4AddressIDFromV3CustID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "cust" + "' and v4table = '" + TAddress.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4InvoiceAddressIDFromV3CustID(int v3id)
        {
            // Same fallback as the address-link version: 'cust (inv)' first, then 'cust'.
            int v4id = Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "cust (inv)" + "' and v4table = '" + TAddress.DatabaseTableName + "' ").GetValueOrDefault();
            if (v4id == 0)
            {
                v4id = GetV4AddressIDFromV3CustID(v3id);
            }

            return v4id;
        }

        private int GetV4AddressIDFromV3BranchID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "custbranches" + "' and v4table = '" + TAddress.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4ContractIDFromV3PWID(int v3PWID)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3PWID + " and oldtable = '" + "PWMain" + "' and v4table = '" + TContract.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4AddressGroupingFromV3BranchID(int v3id)
        {
            // The grouping query runs only when the branch maps to an address. An unmapped branch
            // returns 0 without a second query.
            int v4id = GetV4AddressIDFromV3BranchID(v3id);
            if (v4id > 0)
            {
                return Sql.ExecuteGetFirstValue("select grouping from address where id = " + v4id + " ").GetValueOrDefault();
            }
            return 0;
        }

        private int GetV4DeliveryIDFromFromForeignID(int v4id)
        {
            // Looks up the Address by ForeignID. When several addresses share that ForeignID, the
            // first row returned supplies the Grouping.
            return Sql.ExecuteGetFirstValue("select Grouping from Address where ForeignID = " + v4id + "" + "").GetValueOrDefault();
        }

        private int GetV4CompanyIDFromV3BranchID(int v3id)
        {
            // custbranches ids map both to companies and to addresses; the v4table filter picks
            // the company row.
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "custbranches" + "' and v4table = '" + TCompany.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4PaymentIDFromV3PaymentID(int v3ID)
        {
            int? paymentID = Sql.ExecuteGetFirstValue(Sql.Format("select v4id from dataconversionlookup where oldid = {0} and oldtable = '{1}' and v4table ='{2}'", v3ID, "payments", TPayment.DatabaseTableName));
            // An explicit HasValue check; the effect is the same as GetValueOrDefault, with no
            // mapping giving 0.
            if (paymentID.HasValue)
            {
                return (int)paymentID;
            }
            return 0;
        }
        private static int GetV4CompanyIDFromV3CustID(int v3id)
        {
            int? macc = Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "cust" + "' and v4table = '" + TCompany.DatabaseTableName + "' ");

            // Same rule: a null first value, meaning no mapping, returns 0.
            if (macc != null)
            {
                return (int)(macc);
            }

            return 0;
        }

        private int GetV4Classification(int v3id, string v3Table)
        {
            // The caller's v3 table name is quote-doubled, so a single method serves any source
            // table mapped into classifications.
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + (v3Table ?? "").Replace("'", "''") + "' and v4table = '" + TClassification.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetClassificationFromV3TableAndDescription(string v3Table, string Descritpion)
        {
	        // Matches the exact v3Table and Description text in Classification itself rather than
	        // the lookup table.
	        return Sql.ExecuteGetFirstValue(Sql.Format("select id from classification where v3Table='{0}' and Description='{1}'", v3Table, Descritpion)).GetValueOrDefault();
        }

		private int GetV4ClassificationFromClassifications(int v3id, int ParentID, string v3Table) 
        {
            // Queries Classification directly. The same v3 id under a different ParentID gives a
            // different row, or 0.
            return Sql.ExecuteGetFirstValue("select ID from Classification where v3ID = " + v3id + " and ParentID = " + ParentID + " and v3Table = '" + (v3Table ?? "").Replace("'", "''") + "' ").GetValueOrDefault();
        }


        private int GetV4CatTypes(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "ProductCats" + "' and v4table = '" + TClassification.DatabaseTableName + "' ").GetValueOrDefault();
        }
        private int GetV4FuelTypeFromV3Types(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "VehicleFuelTypes" + "' and v4table = '" + TClassification.DatabaseTableName + "' ").GetValueOrDefault();
        }
        private int GetV4RateLabelID(string label, int ParentID)
        {
            // Finds a classification by its description under a given parent. The label is
            // quote-doubled, and null is treated as ''.
            return Sql.ExecuteGetFirstValue("select ID from Classification where description = '" + (label ?? "").Replace("'", "''") + "' and ParentID = " + ParentID + " ").GetValueOrDefault();
        }
        private int GetV4PurchaseTypeFromV3Types(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where oldid = " + v3id + " and oldtable = '" + "VehiclePurchaseTypes" + "' and v4table = '" + TClassification.DatabaseTableName + "' ").GetValueOrDefault();
        }

        private int GetV4VehicleTypeFromV3Types(int v3id)
        {
            // Same lookup as the ones above, with the filters written in a different order.
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where v4table = '" + TClassification.DatabaseTableName + "' and oldTable = 'VehicleCategories' and OldID = " + v3id + " ").GetValueOrDefault();
        }

        private int GetV4SOStatusFromV3Types(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where v4table = '" + TClassification.DatabaseTableName + "' and oldTable = 'SOItemStatus' and OldID = " + v3id + " ").GetValueOrDefault();
        }


        private int GetV4CurrencyIDFromV3CurrencyID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select v4ID from dataConversionlookup where v4table = '" + TCurrency.DatabaseTableName + "' and oldTable = 'Currencies' and OldID = " + v3id + " ").GetValueOrDefault();
        }

        private int GetV4ContactIDFromContactName(string fName, string sName)
        {
            // Quotes are doubled only in non-empty names. string.Format renders a null name as
            // empty text, so a null first name matches FirstName = ''.
            if (!string.IsNullOrEmpty(fName))
            {
                fName = fName.Replace("'", "''");
            }
            if (!string.IsNullOrEmpty(sName))
            {
                sName = sName.Replace("'", "''");
            }

            return Sql.ExecuteGetFirstValue(Sql.Format(string.Format("select ID from Contact where FirstName = '{0}' and Surname = '{1}'", fName, sName))).GetValueOrDefault();
        }

        public int GetV4ClassificationParentID(string Description)
        {
            // Only top-level classifications (parentid 0) are searched. The returned id can serve
            // as the ParentID argument of GetV4RateLabelID or
            // GetV4ClassificationFromClassifications.
            return Sql.ExecuteGetFirstValue("select ID from Classification where parentid = 0 and description = '" + (Description ?? "").Replace("'", "''") + "'").GetValueOrDefault();
        }
    }
}
