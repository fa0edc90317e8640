/*
 * Maps one row of the task table onto read-only properties. LoadDataSpecific fills the
 * field-backed properties by matching each field item's name and reading the reader column at its
 * ordinal. Status and Priority are computed from precached classification objects linked through
 * their ID fields. BuildResultSpecific adds the "CreatedByContact" singleton, and Contact is
 * declared as a left-joined foreign key on ContactID.
 */
using System;


namespace Garrora.Data.X
{
    /// <summary>
    /// A representation of the TTask table in the database.
    /// </summary>
	public class XTask : XBase
	{
		protected override string GetDatabaseTableName
		{
			get
			{
				// The metadata lookup is keyed on typeof(TTask), not on this class, so the table
				// name comes from TTask's entry.
				return TConst.ObjectMetadata[typeof(TTask)].DatabaseTable;
			}
		}

		public override Garrora.Search.TSearch GetSearchObject()
		{
			return new Garrora.Search.TTaskSearch();
		}

		/// <summary>
		/// A fixed pipe-separated string, returned as is with no lookup.
		/// </summary>
		public override string GetSearchIDFieldName
		{get {return "ID|(int)|Task|ID";}}


		[XField("ContactID")]
		public int ContactID { get; private set; }


        /// <summary>
        /// field : Subject
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("Subject")]
		public string Subject { get; private set; }


        /// <summary>
        /// field : StartDate
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("StartDate")]
		public DateTime? StartDate { get; private set; }


        /// <summary>
        /// field : DueDate
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("DueDate")]
		public DateTime? DueDate { get; private set; }


		[XField("StatusClassificationID")]
		public int StatusClassificationID { get; private set; }

		/// <summary>
		/// Linked to StatusClassificationID; the Status getter reads its Description.
		/// </summary>
		[XPrecachedObjectProperty("StatusClassificationID", "")]
		public XClassification StatusClassification { get; private set; }


        /// <summary>
        /// field : Status
        /// </summary>
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", new string[] { "StatusClassificationID", "StatusClassification"})]
		public string Status
		{
			get
			{
				// With no classification object, the getter returns an empty string rather than
				// null; a present classification can still yield whatever its Description holds.
				if(StatusClassification != null)
				{
					return StatusClassification.Description;

				}
				return "";
			}
		}


		[XField("PriorityClassificationID")]
		public int PriorityClassificationID { get; private set; }

		/// <summary>
		/// Linked to PriorityClassificationID in the same way the status pair is.
		/// </summary>
		[XPrecachedObjectProperty("PriorityClassificationID", "")]
		public XClassification PriorityClassification { get; private set; }


        /// <summary>
        /// field : Priority
        /// </summary>
        [GarroraReportOptions(true, false, "Priority")]
        [XPropertyDependency("this", new string[] { "PriorityClassificationID", "PriorityClassification" })]
		public string Priority
		{
			get
			{
				// Same fallback as Status: an empty string when the classification is missing.
				if(PriorityClassification != null)
				{
					return PriorityClassification.Description;

				}
				return "";
			}
		}


        /// <summary>
        /// field : Complete
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("Complete")]
		public bool Complete { get; private set; }


		[XField("OwnerID")]
		public int OwnerID { get; private set; }


		[XField("Description_HTML")]
		public string Description_HTML { get; private set; }


        /// <summary>
        /// field : Description_PlainText
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("Description_PlainText")]
		public string Description_PlainText { get; private set; }


        /// <summary>
        /// field : Private
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("Private")]
		public bool Private { get; private set; }


        /// <summary>
        /// field : DateCompleted
        /// </summary>
        [GarroraReportOptions(true, true)]
		[XField("DateCompleted")]
		public DateTime? DateCompleted { get; private set; }

		/// <summary>
		/// Left join from ContactID to Contact.ID that reads both active and archived contacts, so
		/// a task whose contact is missing or archived is not dropped by the join.
		/// </summary>
		[XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
		public XContact Contact { get; private set; }

		/// <summary>
		/// Reads the CreatedByContact singleton with XTask and XContact as the type arguments.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
        {
			ReadSingleton<XTask, XContact>(path, stuff, "CreatedByContact", true);

        }
        /// <summary>
        /// Only the field-backed properties are set here; StatusClassification,
        /// PriorityClassification and Contact are not assigned in this method. Field items whose
        /// names match no case are skipped silently.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
        {
            //Loop through any property that represents a field in this view/table. Load it's value from the data reader
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                //set the x object property value
                switch (fieldItem.FieldName)
                {

					// Each case label must equal the XField name exactly; a property whose name
					// has no case keeps its default value, for example 0 for an int.
					case "ContactID":
						ContactID = XAssignValue(ContactID, dr[fieldItem.Ordinal]);
						break;
					case "Subject":
						Subject = XAssignValue(Subject, dr[fieldItem.Ordinal]);
						break;
					case "StartDate":
						StartDate = XAssignValue(StartDate, dr[fieldItem.Ordinal]);
						break;
					case "DueDate":
						DueDate = XAssignValue(DueDate, dr[fieldItem.Ordinal]);
						break;
					case "StatusClassificationID":
						StatusClassificationID = XAssignValue(StatusClassificationID, dr[fieldItem.Ordinal]);
						break;
					case "PriorityClassificationID":
						PriorityClassificationID = XAssignValue(PriorityClassificationID, dr[fieldItem.Ordinal]);
						break;
					case "Complete":
						Complete = XAssignValue(Complete, dr[fieldItem.Ordinal]);
						break;
					case "OwnerID":
						OwnerID = XAssignValue(OwnerID, dr[fieldItem.Ordinal]);
						break;
					case "Description_HTML":
						Description_HTML = XAssignValue(Description_HTML, dr[fieldItem.Ordinal]);
						break;
					case "Description_PlainText":
						Description_PlainText = XAssignValue(Description_PlainText, dr[fieldItem.Ordinal]);
						break;
					case "Private":
						Private = XAssignValue(Private, dr[fieldItem.Ordinal]);
						break;
					// DateCompleted is nullable, so the value passed through XAssignValue lands in
					// a DateTime? property.
					case "DateCompleted":
						DateCompleted = XAssignValue(DateCompleted, dr[fieldItem.Ordinal]);
						break;
                }
            }
        }
	}
}
