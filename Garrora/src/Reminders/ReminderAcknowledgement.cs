using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Reminders
{
    /// <summary>
    /// Acknowledgement List (stored in a internal dictionary) is used to keep track of what reminders
    /// have been acknowledged by each user, and what reminders are outstanding.  Outstanding meaning,
    /// differnt version numbers, or expired due dates.
    /// 
    /// The dictionary is keyed user id, reminder id so we can quickly look up an Acknowledgement based
    /// on those to criteria
    /// 
    /// </summary>
    public class ReminderAcknowledgement
    {
        /// <summary>
        /// Keyed by the string from Acknowledgement.BuildKey, so at most one entry exists per user
        /// and reminder.
        /// </summary>
        private Dictionary<string, Acknowledgement> acknowledgements = new Dictionary<string, Acknowledgement>();


        #region AcknowledgementChangedEvent
        /// <summary>
        /// This event is fired when any changes are made to the Acknowledgements (dictionary)
        /// </summary>
        public class AcknowledgementChangedEventArgs : EventArgs
        {

        }

        /// <summary>
        /// Delegate for handling AcknowledgementsChanged Events
        /// </summary>
        public delegate void AcknowledgementsChangedDelegate(AcknowledgementChangedEventArgs e);

        /// <summary>
        /// Event handler for any changes made to the Acknowledgements (dictionary)
        /// </summary>
        public event AcknowledgementsChangedDelegate AcknowledgementsChanged;
        #endregion

        /// <summary>
        /// Serializable version of the Dictionary
        /// </summary>
        /// <returns></returns>
        public List<Acknowledgement> GetAcknowledgements()
        {
            lock (acknowledgements)
            {
                return new List<Acknowledgement>(acknowledgements.Values.ToList());
            }
        }

        /// <summary>
        /// Checks against the Acknowledgement (within the dictionary).  The acknowledged version number must be
        /// at least the given version number
        /// </summary>
        /// <returns>True, if already acknowledged.  False, if not</returns>
        /// <param name="userID"></param>
        /// <param name="reminderID"></param>
        /// <param name="versionNumber"></param>
        /// <param name="due">UtcDateTime</param>
        public bool HasReminderBeenAcknowledged(int userID, int reminderID, int versionNumber, DateTime due)
        {
            // Every dictionary access is locked on the dictionary, so calls from several threads
            // do not overlap.
            lock (acknowledgements)
            {
                string key = Acknowledgement.BuildKey(userID, reminderID);

                if (acknowledgements.ContainsKey(key))
                {
                    // Record when this was last touched
                    acknowledgements[key].LastTouch = DateTime.Now;

                    // An older acknowledged version counts as outstanding. For example,
                    // acknowledged version 2 against version 3 gives false. due is not compared
                    // here.
                    return (acknowledgements[key].ReminderVersionNumber >= versionNumber);
                }
                else
                {
                    return false;
                }
            }
        }
        

        /// <summary>
        /// Adds an acknowledgement to the dictionary, if it already exists, it is updated with the latest dates
        /// The dictionary is keyed user id, reminder id so we can quickly look up an Acknowledgement based on those 
        /// to criteria
        /// 
        /// Acknowledgements should be PURGED when their due dates expire.
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="reminderID"></param>
        /// <param name="versionNumber"></param>
        /// <param name="due">UtcDateTime</param>
        public void AcknowledgeReminder(int userID, int reminderID, int versionNumber, DateTime due)
        {
            lock (acknowledgements)
            {
                string key = Acknowledgement.BuildKey(userID, reminderID);

                // A repeat acknowledgement replaces the version and due date, so acknowledging a
                // lower version than before lowers the stored one.
                if (acknowledgements.ContainsKey(key))
                {
                    acknowledgements[key].ReminderDue = due;
                    acknowledgements[key].ReminderVersionNumber = versionNumber;
                    acknowledgements[key].LastTouch = DateTime.Now;
                }
                else
                {
                    acknowledgements.Add(key, new Acknowledgement
                    {
                        ReminderVersionNumber = versionNumber,
                        ReminderDue = due,
                        ReminderID = reminderID,
                        UserID = userID
                    });
                }
            }


            // Raised outside the lock, so handlers can call back into this class. It is raised
            // even when nothing changed.
            if (AcknowledgementsChanged != null)
                AcknowledgementsChanged(new AcknowledgementChangedEventArgs());
        }

        /// <summary>
        /// Removes any expired Acknowledgement from the dictionary.  Expired, meaning, the due date has passed
        /// </summary>
        public void PurgeOldEntries()
        {
            bool somethingHappened = false;

            lock (acknowledgements)
            {
                // Keys are copied to a list first, because removing entries while enumerating the
                // dictionary would throw.
                foreach (string key in acknowledgements.Values.Where(o => o.Expired).ToList().ConvertAll(o => o.Key))
                {
                    somethingHappened = true;

                    acknowledgements.Remove(key);
                }
            }

            // The event is raised only if at least one entry was removed.
            if (somethingHappened)
                if (AcknowledgementsChanged != null)
                    AcknowledgementsChanged(new AcknowledgementChangedEventArgs());
        }

        /// <summary>
        /// Clears out all entries within the Acknowledgement dictionary
        /// </summary>
        public void ClearAll()
        {
            lock (acknowledgements)
            {
                acknowledgements.Clear();
            }

            if (AcknowledgementsChanged != null)
                AcknowledgementsChanged(new AcknowledgementChangedEventArgs());
        }
    }
}
