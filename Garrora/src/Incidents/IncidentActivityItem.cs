/*
 * Builds a single, newest-first timeline for an incident by merging its calls and its notes into
 * one list of uniform display rows. TIncidentActivity loads both sources in its constructor and
 * wraps each one in a TIncidentActivityItem. Its two constructors map a call or a note onto the
 * same date, description, contact, Median and origin fields.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Incidents
{
    public class TIncidentActivity
    {

        private List<TIncidentActivityItem> _Activity = new List<TIncidentActivityItem>();

        public List<TIncidentActivityItem> Activity
        {
            get { return _Activity; }
        }    


        public TIncidentActivity(TIncidentItem IncidentItem)
        {
            // Calls are fetched by the incident table name and record ID, and null entries in the
            // result are skipped.
            List<TCall> calls = TCall.GetList(TIncidentItem.DatabaseTableName, IncidentItem.ID);

            for (int x = 0; x < calls.Count; x++)
            {
                if (calls[x] != null)
                {
                    _Activity.Add(new TIncidentActivityItem(calls[x]));
                }
            }

            Notes.TPowerNoteWrapper nw = new Notes.TPowerNoteWrapper(IncidentItem, "IncidentActivity", true, false);

            for (int x = 0; x < nw.NotesList.Count; x++)
            {
                _Activity.Add(new TIncidentActivityItem(nw.NotesList[x]));
            }

            try
            {
                // Comparing b against a puts the latest ItemDateTime first, so calls and notes are
                // interleaved by time rather than grouped by source.
                _Activity.Sort((a, b) => {
                    return b.ItemDateTime.CompareTo(a.ItemDateTime);
                });
            }
            catch (Exception ex)
            {
                // A failing comparison is only written to the console; the constructor still
                // completes, with the list in whatever order Sort left it.
                Console.WriteLine(ex.ToString());
            }

        }

       
    }
    /// <summary>
    /// A read-only snapshot of one activity row. Values are copied at construction and not
    /// refreshed from the source object, which BaseObject keeps for callers that need it.
    /// </summary>
    public class TIncidentActivityItem
    {
        private TBase baseObject;

        private DateTime _ItemDateTime;

        private string _Description;

        private string _Contact;

        private string _Median;

        private string _CreatedFrom;



        public TBase BaseObject
        {
            get { return baseObject; }
        }

        public DateTime ItemDateTime
        {
            get { return _ItemDateTime; }
        }

        public string Description
        {
            get { return _Description; }
        }

        public string Contact
        {
            get { return _Contact; }
        }

        public string Median
        {
            get { return _Median; }
        }

        public string CreatedFrom
        {
            get { return _CreatedFrom; }
        }

        /// <summary>
        /// Leaves every field at its default, so ItemDateTime is DateTime.MinValue and the strings
        /// are null.
        /// </summary>
        public TIncidentActivityItem()
        {

        }

        public TIncidentActivityItem(TCall Call)
        {
            _ItemDateTime = Call.CallDateAndTime;
            // HTML notes are reduced to plain text with their formatting preserved.
            _Description = HTMLParser.TParseFunctions.GetPlainText(Call.Notes, HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
            _Median = Call.CommunicationType.ToString();

            // Contact stays null when the call has no contact.
            if (Call.Contact != null)
            {
                _Contact = Call.Contact.DisplayName;
            }

            baseObject = Call;
            // Any call type other than Call is labelled "Call Back".
            _CreatedFrom = (Call.CallType == TCall.eCallType.Call) ? "Call" : "Call Back";
        }

        public TIncidentActivityItem(TNote Note)
        {
            _ItemDateTime = Note.DateAdded;
            _Description = HTMLParser.TParseFunctions.GetPlainText(Note.Notes, HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
            _Median = "Action";

            try
            {
                // The user is read with archived records included. If no record exists, Contact
                // stays null instead of the failure stopping the whole list.
                _Contact = new TUser(Note.AddedUserID, TBase.eReadOptions.Archived).DisplayName;
            }
            catch (Core.Exceptions.RecordNotFoundException)
            {

            }
          

            baseObject = Note;
            _CreatedFrom = Note._objectFriendlyName;
        }
    }
}
