/*
 * Gives a job its invoice and link flags, its reference fields, its three kinds of note text and
 * its date and completion values. Most stored fields go through propertyChangeChecks before they
 * change and call afterPropertyChanged after. Description, actual work done and general notes are
 * not held in fields. Each is a set of TNote records tagged with a descriptor constant, read
 * through a fresh TPowerNoteWrapper and added through AddPowerNote. The plain-text views keep a
 * cached string with a _CACHED flag, and the matching AddNote_ methods clear that flag so the next
 * read rebuilds the string.
 */
using System.Runtime.Serialization;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, Interfaces.IHasCompulsoryActionLists, IHasActionLists, Interfaces.IBase, Interfaces.IHasItemsWithStockAllocation, Interfaces.IHasRates, Interfaces.IHasCostRates, Interfaces.IHasItems, Interfaces.IHasMaterialItems, Interfaces.IHasTimeItems, Interfaces.IHasMiscItems, Interfaces.IHasCurrency, Interfaces.IHasEngineerPlanning, Interfaces.IHasSignatures, Interfaces.IHasProjects, Interfaces.IHasCompany, Interfaces.IHasInvoices, Interfaces.IPrintable, Interfaces.IHasEquipmentLinks, Interfaces.IHasEquipment, Interfaces.IHasSLA, Interfaces.IHasLocationAddress, Interfaces.IHasUserLocationAddress, Interfaces.IObjectLinkDescription, Interfaces.IHasHistory, Interfaces.IHasSalesOrders, Interfaces.IHasPurchaseOrders, Interfaces.IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, Interfaces.IHasCalloutCharge, Interfaces.IIsGenericSearchable, Interfaces.IHasOutlookEntries, Interfaces.IHasDefaultDate, Interfaces.IHasServiceIncidents, Interfaces.IHasJobSheets, Interfaces.IHasGroupedItems, Interfaces.ISiteHistoryItem, Interfaces.ISignatureUseItem, Interfaces.IHasPurchaseInvoices, Interfaces.IHasCalls, Interfaces.IGenericReferenceNumber, Interfaces.ILinkedContractVisit, Interfaces.IHasRefrigerantSystems, Interfaces.IRemoteCustomerIsolation, SLA.IObjectWithSLA, SLA.IObjectWithSLAInstance, Interfaces.IQueuedJobList, IChksum, Interfaces.IHasItemNumber, IIsSyncable, Interfaces.IHasEquipmentActionLists, Interfaces.IHasEquipmentActionListTemplateLinks, MSGraph.IMSGraphExportable, Interfaces.ISupportsPropertyChangeNotificationsV2, Interfaces.IHasPCNCalculatedFields, Interfaces.IAudit, Interfaces.IHasTemplates, Interfaces.IHasCertificates, Interfaces.IHasPrintTemplateFromTemplate, Interfaces.ISupportsOldPCN, Interfaces.IMergeableParentObject
    {
        #region public bool Invoiced

        /// <summary>
        /// Gets if the job is invoiced or not
        /// </summary>
        [Attributes.PCNProperty(typeof(bool), "Invoiced", "Invoiced", IsTriggerProperty = false, DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [Attributes.ObjectTree("Invoiced", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Invoiced")]
        public bool Invoiced { get { return Invoices.Count > 0; } }


        // A stored flag kept apart from Invoiced: Invoiced reads only the invoice count and never
        // this field, so setting it doesn't change what Invoiced returns.
        public bool InternalSetInvoiced
        {
            get
            {
                return _InternalSetInvoiced;
            }
            set
            {
                _InternalSetInvoiced = value;
            }

        }

        #endregion


        #region public bool IsLinkedToProject

        // Projects_CACHED is cleared before the count is taken, so each call reads Projects with
        // its cache flag off; true when at least one project is linked.
        public bool IsLinkedToProject { get { Projects_CACHED = false; return Projects.Count > 0; } }
        #endregion


        #region public bool IsLinkedToContractVisit

        // True when the job has at least one linked contract visit that is neither archived nor
        // deleted. The link list is loaded once per cache cycle and kept in _ContractVisitLinks.
        public bool IsLinkedToContractVisit
        {
            get
            {
                if (!ContractVisitLinks_CACHED)
                {
                    // A job with no positive ID has no stored links to look up, so it gets an
                    // empty list and the property returns false.
                    if (ID > 0)
                    {
                        _ContractVisitLinks = TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.CreateJobFromContractVisit);
                    }
                    else
                    {
                        _ContractVisitLinks = new System.Collections.Generic.List<TBase>();
                    }

                    ContractVisitLinks_CACHED = true;
                }

                // Archived or deleted links stay in the cached list but are filtered out here, so
                // a job whose only link is archived returns false.
                return _ContractVisitLinks.FindAll(o => (o.ArchivedOrDeleted == false)).Count > 0;
            }
        }

        #endregion


        #region public TContractVisit LinkedContractVisit

        // Builds the contract visit linked with CreateJobFromContractVisit, read fresh from
        // storage with Active read options, or null when none is found.
        public TContractVisit LinkedContractVisit
        {
            get
            {
                if (!LinkedContractVisit_CACHED)
                {
                    // Reset first so that a job with no linked visits, or none that can be read,
                    // returns null rather than an older value.
                    _linkedContractVisit = null;

                    // With several links, each readable one overwrites the last, so the visit read
                    // last in list order is the one returned.
                    foreach (TContractVisit tl in TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.CreateJobFromContractVisit))
                    {
                        try
                        {
                            // Links with an ID of zero or less are skipped and leave the current
                            // value in place.
                            if (tl.ID > 0)
                            {
                                // A record that can't be found raises RecordNotFoundException,
                                // which is swallowed so the loop moves on to the next link.
                                _linkedContractVisit = new TContractVisit(tl.ID, TBase.eReadOptions.Active);
                            }

                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }

                    }


                }

                return _linkedContractVisit;
            }
        }

        #endregion


        // Null or a percentage worked out by TActionList.CalcCompletePercent over this job's
        // action lists; no value is stored.
        public int? ActionListsCompletePercent { get { return TActionList.CalcCompletePercent(ActionLists); } }

        #region public int JobNumber

        /// <summary>
        /// Gets / sets job number
        /// </summary>
        [GarroraObjectNumber]
        [AvalibleToGenericSearch(true, "JobNumber", true)]
        [DataMember]
        [Attributes.ObjectTree("Job No", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Job No")]
        public int JobNumber
        {
            get
            {
                return _JobNumber;
            }
            set
            {
                // The field changes and afterPropertyChanged runs only when propertyChangeChecks
                // returns true; otherwise the assignment is ignored.
                if (propertyChangeChecks(this, _JobNumber, value))
                {
                    _JobNumber = value;

                    // Inside a property setter GetCurrentMethod().Name is the accessor name, so
                    // this passes "set_JobNumber" rather than "JobNumber"; every setter here
                    // follows the same pattern.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region public string Title

        /// <summary>
        /// Gets/sets the title
        /// </summary>
        [DatabaseFieldName("Title")]
        [AvalibleToGenericSearch(true, "Title")]
        [DataMember]
        [Attributes.ObjectTree("Title", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Title")]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.Plain)]
        public string Title
        {
            get
            {
                // A null title reads as an empty string, so callers can use the result without a
                // null check.
                if (_Title == null) return "";
                return _Title;
            }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion


        #region public string Prefix

        // Unlike Title, OrderRef and JobRef, the getter returns the field as is, so a prefix that
        // was never set reads as null.
        [DatabaseFieldName("Prefix")]
        [AvalibleToGenericSearch(true, "Prefix")]
        [DataMember]
        [Attributes.PCNProperty(typeof(string), "Prefix", "Prefix")]
        [Attributes.ObjectTree("Prefix", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Prefix")]
        public string Prefix
        {
            get
            {
                return _Prefix;
            }
            set
            {
                if (propertyChangeChecks(this, _Prefix, value))
                {
                    _Prefix = value;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion


        // Stores one note as a new TNote linked to this job by ID and by object reference, tagged
        // with noteType so the wrappers can find it by descriptor. The HTML and formatted texts
        // are kept side by side in one record.
        private void AddPowerNote(string htmlNote, string formattedNote, string noteType)
        {
            TNote n = new TNote();

            // Add is called on the empty note and the fields are filled in before Update, so the
            // values set below are written by Update.
            n.Add();

            n.ForeignID = ID;
            n.ForeignObject = this;
            n.Property = noteType;
            n.Notes = htmlNote;
            n.Notes_Formatted = formattedNote;
            n.ModifiedUserID = 0;

            n.Update();
        }

        public void AddNote_Description(string note, string formatted)
        {
            // If the privilege check fails the method returns quietly: no note is added and the
            // cached plain text is kept.
            if (!CheckPrivilgesOnPropertyChange(this, "Description", note)) return;
            // Clears only the plain-text cache, so the next read of Description_PlainText rebuilds
            // it with the new note included.
            Description_PlainText_CACHED = false;
            AddPowerNote(note, formatted, DESCRIPTION_DESCRIPTIOR);
        }

        public void AddNote_ActualWorkDone(string note, string formatted)
        {
            // The check is made against the work-done descriptor constant, while the description
            // and note methods pass the literal names "Description" and "Note".
            if (!CheckPrivilgesOnPropertyChange(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, note)) return;
            ActualWorkDone_PlainText_CACHED = false;
            AddPowerNote(note, formatted, DESCRIPTION_WORK_DONE_DESCRIPTIOR);
        }

        // Appends a general note after the same privilege check, then clears Notes_CACHED so the
        // notes are reread.
        public void AddNote_Note(string note, string formatted)
        {
            if (!CheckPrivilgesOnPropertyChange(this, "Note", note)) return;
            Notes_CACHED = false;
            AddPowerNote(note, formatted, NOTES_DESCRIPTOR);
        }

        // Deletes each TNote tagged with the notes descriptor one at a time, then clears
        // Notes_CACHED. Description and work-done notes are left alone.
        public void ClearNote_Notes()
        {
            foreach (TNote n in TNote.GetList(this, NOTES_DESCRIPTOR))
            {
                n.Delete();
            }

            Notes_CACHED = false;
        }

        // Exposes the description notes as TNote records for the HTML spellchecker, built from a
        // new wrapper on each read.
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.HTML)]
        public System.Collections.Generic.List<TNote> Description_Spellchecker
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription);

                return pn.NotesList;
            }
        }
        
        // Same as Description_Spellchecker but over the actual-work-done notes.
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.HTML)]
        public System.Collections.Generic.List<TNote> ActualWorkDone_Spellchecker
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription);

                return pn.NotesList;
            }
        }
        
        // Same as Description_Spellchecker but over the general notes.
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.HTML)]
        public System.Collections.Generic.List<TNote> Notes_Spellchecker
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, NOTES_DESCRIPTOR, false, Settings.General.UseTimestampOnNotesAndDescription);

                return pn.NotesList;
            }
        }
        
        // Joins the description notes through a new wrapper on each read, honouring the timestamp
        // setting, and copies the result into _Description before returning it.
        public string Description
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription);
                _Description = pn.Notes;
                return pn.Notes;
            }
            set
            {

            }
        }

        // Builds the same wrapper as Description but returns its formatted text, while still
        // copying the unformatted notes into _Description.
        public string Description_Formatted
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription);
                _Description = pn.Notes;
                return pn.Notes_Formatted;
            }
            set
            {
            }
        }

        // Same wrapper as Description with true for the two extra arguments; the result is not
        // copied into _Description.
        public string Description_Remote
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription, true, true);
                return pn.Notes;
            }
        }

        // Work-done counterpart of Description_Remote, built with the same two extra arguments set
        // to true.
        public string ActualWorkDone_Remote
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription, true, true);
                return pn.Notes;
            }
        }

        // Notes counterpart of Description_Remote.
        public string Notes_Remote
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, NOTES_DESCRIPTOR, false, Settings.General.UseTimestampOnNotesAndDescription, true, true);
                return pn.Notes;
            }
            set
            {
            }
        }

        // Takes the HTML from Notes_Remote's wrapper and converts it with GetPlainText, using
        // PreserveFormatting.
        public string Notes_Remote_PlainText
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, NOTES_DESCRIPTOR, false, Settings.General.UseTimestampOnNotesAndDescription, true, true);
                return HTMLParser.TParseFunctions.GetPlainText(pn.Notes, HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
            }
            set
            {
            }
        }
        
        // Built with true as the third argument and without the timestamp setting or the extra
        // arguments, unlike the timestamped Description.
        [Attributes.ObjectTree("Description (No Time Stamp)", "", Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description_NoTimeStamp
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, true);
                return pn.Notes;
            }
        }
        
        // Work-done counterpart of Description_NoTimeStamp, using the same three-argument wrapper.
        [Attributes.ObjectTree("Actual Work Done (No Time Stamp)", "", Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ActualWorkDone_NoTimeStamp
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, true);
                return pn.Notes;
            }
        }
        
        // Notes counterpart of Description_NoTimeStamp.
        [Attributes.ObjectTree("Notes (No Time Stamp)", "", Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Notes_NoTimeStamp
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, NOTES_DESCRIPTOR, true);
                return pn.Notes;
            }
        }
        
        // Formatted text from the same three-argument wrapper used by Description_NoTimeStamp.
        public string Description_Formatted_NoTimeStamp
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, true);
                return pn.Notes_Formatted;
            }
        }
        
        // Formatted work-done text from the three-argument wrapper.
        public string ActualWorkDone_Formatted_NoTimeStamp
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, true);
                return pn.Notes_Formatted;
            }
        }
        
        // Formatted notes text from the three-argument wrapper.
        public string Notes_Formatted_NoTimeStamp
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, NOTES_DESCRIPTOR, true);
                return pn.Notes_Formatted;
            }
        }



        // Cached description text. It is built once, with true as the third argument and false for
        // the two extra ones, and kept until AddNote_Description clears
        // Description_PlainText_CACHED.
        [GarroraReportOptions(true, true, "Work To Be Done (Plain Text)")]
        [Attributes.ObjectTree("Description", "", Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description_PlainText
        {
            get
            {
                if (!Description_PlainText_CACHED)
                {
                    Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, true, Settings.General.UseTimestampOnNotesAndDescription, false, false);
                    _Description_PlainText = pn.Notes;
                    Description_PlainText_CACHED = true;
                }

                return _Description_PlainText;
            }

            set
            {

            }
        }

        // Cached printable description. It takes the wrapper's notes with false as the third
        // argument, then strips the HTML with GetPlainText and PreserveFormatting. It has its own
        // flag, Description_PlainText_Print_CACHED, which none of the methods here clear.
        public string Description_PlainText_Print
        {
            get
            {
                if (!Description_PlainText_Print_CACHED)
                {
                    string html = "";
                    Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription, false, false);
                    html = pn.Notes;
                    _Description_PlainText_Print = HTMLParser.TParseFunctions.GetPlainText(html, HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    Description_PlainText_Print_CACHED = true;
                }

                return _Description_PlainText_Print;
            }
        }

        // Work-done counterpart of Description: rebuilt on each read and copied into
        // _ActualWorkDone.
        public string ActualWorkDone
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription);
                _ActualWorkDone = pn.Notes;

                return pn.Notes;
            }
            set
            {

            }
        }

        // Formatted work-done text from a new wrapper on each read; nothing is copied into a
        // field.
        public string ActualWorkDone_Formatted
        {
            get
            {
                Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription);
                return pn.Notes_Formatted;
            }
            set
            {
            }
        }

        // Empty when the job has no SLA; otherwise the TimeSpan from ExecuteSLATime as formatted
        // by cUtils.FormatTimeSpan.
        public string ResponseTimeLeft
        {
            get
            {
                if (HasSLA)
                {
                    return Core.cUtils.FormatTimeSpan(ExecuteSLATime());
                }
                else
                {
                    return "";
                }
            }
        }

        // Cached work-done text built like Description_PlainText and cleared by
        // AddNote_ActualWorkDone.
        [GarroraReportOptions(true, true, "Actual Work Done (Plain Text)")]
        [Attributes.ObjectTree("Actual Work Done", "", Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ActualWorkDone_PlainText
        {
            get
            {
                if (!ActualWorkDone_PlainText_CACHED)
                {
                    Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, true, Settings.General.UseTimestampOnNotesAndDescription, false, false);
                    _ActualWorkDone_PlainText = pn.Notes;
                    ActualWorkDone_PlainText_CACHED = true;
                }

                return _ActualWorkDone_PlainText;
            }

            set
            {

            }
        }

        // Printable work-done text: HTML notes passed through GetPlainText with
        // PreserveFormatting, cached under ActualWorkDone_PlainText_Print_CACHED.
        public string ActualWorkDone_PlainText_Print
        {
            get
            {
                if (!ActualWorkDone_PlainText_Print_CACHED)
                {
                    string html = "";
                    Notes.TPowerNoteWrapper pn = new Notes.TPowerNoteWrapper(this, DESCRIPTION_WORK_DONE_DESCRIPTIOR, false, Settings.General.UseTimestampOnNotesAndDescription, false, false);
                    html = pn.Notes;
                    _ActualWorkDone_PlainText_Print = HTMLParser.TParseFunctions.GetPlainText(html, HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    ActualWorkDone_PlainText_Print_CACHED = true;
                }

                return _ActualWorkDone_PlainText_Print;
            }
        }


        #region public DateTime? StartDate_Date

        // Date part of StartDate with the time set to midnight, or null when there is no start
        // date; e.g. 14:30 on a given day gives midnight of that same day.
        public System.DateTime? StartDate_Date {get { if (StartDate.HasValue) { return StartDate.Value.Date; } else {return null;}}}


        #endregion

        #region public DateTime? EndDate_Date

        // Date part of EndDate at midnight, or null when EndDate has no value.
        public System.DateTime? EndDate_Date { get { if (EndDate.HasValue) {return EndDate.Value.Date;} else { return null; } } }


        #endregion
        #region public TimeSpan? StartDate_Time

        // Time of day of StartDate, or null; e.g. a start at 14:30 gives a TimeSpan of 14 hours 30
        // minutes.
        [Attributes.ObjectTree("Start Time", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [GarroraReportOptions(true, false, "Start Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public System.TimeSpan? StartDate_Time
        {
            get
            {
                if (StartDate.HasValue)
                {
                    return StartDate.Value.TimeOfDay;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
        #region public TimeSpan? EndDate_Time

        // Time of day of EndDate, or null when there is no end date.
        [Attributes.ObjectTree("End Time", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [GarroraReportOptions(true, false, "End Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public System.TimeSpan? EndDate_Time
        {
            get
            {
                if (EndDate.HasValue)
                {
                    return EndDate.Value.TimeOfDay;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion


        #region public DateTime TargetCloseDate

        // Plain stored value with no change checks and no afterPropertyChanged call.
        [GarroraReportOptions(true, true, "Target Close Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public System.DateTime TargetCloseDate
        {
            get
            {
                return _TargetCloseDate;
            }

            set
            {
                _TargetCloseDate = value;
            }
        }
        #endregion

        #region public DateTime? StartDate

        // Setting the start date keeps the end from falling before it by moving _EndDate forward
        // when needed.
        [UserVisible("Start Date", typeof(System.DateTime), false)]
        [GarroraDemoDate]
        [AvalibleToGenericSearch(true, "StartDate")]
        [DataMember]
        [Attributes.PCNProperty(typeof(System.DateTime), "Start Date", "StartDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [GarroraReportOptions(true, true, "Start Date")]
        [Attributes.ObjectTree("Start Date", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.SLA.SLAStartTime(typeof(TJob), "Start Date/Time")]
        public System.DateTime? StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                // With valuesSupplied false, the checks and the code below run even when the same
                // value is assigned again.
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _StartDate, value, valuesSupplied: false))
                {
                    _StartDate = value;

                    // Both branches make the same adjustment: if the new start is later than the
                    // end, the end is moved to equal the start. E.g. start set to 10:00 with end
                    // at 09:00 makes the end 10:00. Comparisons with a null date are false, so
                    // nothing moves when either value is null.
                    if (AllDay)
                    {
                        if (_StartDate > _EndDate)
                        {
                            // The field is written directly, not through EndDate, so no EndDate
                            // checks or change notice run for this adjustment.
                            _EndDate = _StartDate;
                        }

                    }
                    else
                    {
                        // Same rule as the all-day branch: a start later than the end pulls the
                        // end forward to the start.
                        if (_StartDate > _EndDate)
                        {
                            _EndDate = _StartDate;
                        }
                    }

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region public DateTime? EndDate

        [UserVisible("End Date", typeof(System.DateTime), false)]
        [GarroraDemoDate]
        [AvalibleToGenericSearch(true, "EndDate")]
        [DataMember]
        [Attributes.PCNProperty(typeof(System.DateTime), "End Date", "EndDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [GarroraReportOptions(true, true, "End Date")]
        [Attributes.ObjectTree("End Date", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public System.DateTime? EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                // Same valuesSupplied: false form as StartDate, so the checks and the code below
                // run even when the same value is assigned again.
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _EndDate, value, valuesSupplied: false))
                {
                    _EndDate = value;

                    // The start is pulled back only for all-day jobs. On other jobs an end earlier
                    // than the start is kept as given.
                    if (AllDay)
                    {
                        if (_EndDate < _StartDate)
                        {
                            // Written straight to the field, so StartDate's checks and change
                            // notice are skipped.
                            _StartDate = _EndDate;
                        }
                    }

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region public bool AllDay
        /// <summary>
        /// Flags whether the visit takes all day
        /// </summary>
        [Attributes.PCNProperty(typeof(bool), "All Day", "AllDay", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [Attributes.ObjectTree("All Day", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "All Day")]
        [DataMember]
        public bool AllDay
        {
            get
            {
                return _AllDay;
            }
            set
            {
                // Changing AllDay doesn't adjust either date; the rule takes effect on the next
                // StartDate or EndDate assignment.
                if (propertyChangeChecks(this, _AllDay, value))
                {
                    _AllDay = value;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }



        #endregion

        #region public DateTime? CallDate

        /// <summary>
        /// When was the call logged?
        /// </summary>
        [DataMember]
        [Attributes.PCNProperty(typeof(System.DateTime), "Call Date", "CallDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [GarroraReportOptions(true, true, "Call Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [Attributes.ObjectTree("Call Date", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [Garrora.SLA.SLAStartTime(typeof(TJob), "Call Date/Time")]
        public virtual System.DateTime? CallDate
        {
            get
            {
                return _CallDate;
            }
            set
            {
                // Uses the short form of propertyChangeChecks, without a property name, as
                // JobNumber, Title and AllDay do.
                if (propertyChangeChecks(this, _CallDate, value))
                {
                    _CallDate = value;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region public string OrderRef

        [DatabaseFieldName("OrderRef")]
        [AvalibleToGenericSearch(true, "OrderRef")]
        [DataMember]
        [Attributes.PCNProperty(typeof(string), "Order Ref", "OrderRef")]
        [GarroraReportOptions(true, true, "Order Ref")]
        [Attributes.ObjectTree("Order Ref", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.Plain)]
        public string OrderRef
        {
            get
            {
                // A null order reference reads as an empty string.
                if (_OrderRef == null) return "";
                return _OrderRef;
            }
            set
            {
                // Uses the named form with valuesSupplied: false, like StartDate and EndDate,
                // while JobRef below uses the short form.
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, this._OrderRef, value, valuesSupplied: false))
                {
                    _OrderRef = value;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region public string JobRef

        [DatabaseFieldName("JobRef")]
        [AvalibleToGenericSearch(true, "JobRef")]
        [DataMember]
        [Attributes.PCNProperty(typeof(string), "Job Ref", "JobRef")]
        [Attributes.ObjectTree("Job Ref", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Job Ref")]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.Plain)]
        public string JobRef
        {
            get
            {
                // A null job reference reads as an empty string.
                if (_JobRef == null) return "";
                return _JobRef;
            }
            set
            {
                if (propertyChangeChecks(this, _JobRef, value))
                {
                    _JobRef = value;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region public bool Complete

        [UserVisible("Complete", typeof(bool), false)]
        [Attributes.PCNProperty(typeof(bool), "Complete", "Complete", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [DataMember]
        [GarroraReportOptions(true, true, "Complete")]
        [Attributes.ObjectTree("Complete", "", Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public virtual bool Complete
        {
            get
            {
                return _Complete;
            }
            set
            {
                // valuesSupplied is false, so assigning true to a job that is already complete runs
                // MarkAsComplete again.
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _Complete, value, valuesSupplied: false))
                {
                    _Complete = value;

                    // MarkAsComplete runs only when the value is true; setting false only stores
                    // the flag and does not reverse anything MarkAsComplete did.
                    if (_Complete)
                    {
                        MarkAsComplete();
                    }

                    // Runs after the flag is stored and whichever way it changed, so the SLA
                    // manager sees the new Complete value. The null test reads the
                    // ServiceLevelAgreementInstance property, while the call passes the
                    // _SLAInstance field.
                    if (ServiceLevelAgreementInstance != null)
                    {
                        SLA.SLAManager.GetInstance().CheckSLAEnd(this, _SLAInstance);
                    }

                    // Called last, after MarkAsComplete and the SLA check.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }





        #endregion

    }
}
