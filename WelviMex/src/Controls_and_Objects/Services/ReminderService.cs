/*
 * Holds the current user's due certificate reminders and passes each change to registered
 * subscriber callbacks. UpdateReminders reloads or replaces the active list, then calls every
 * subscriber with it. Snooze and dismiss first record an acknowledgement and purge old
 * acknowledgement entries. The bulk versions then reload the list so subscribers see the result.
 */
using Garrora;
using Garrora.Data;
using Garrora.Reminders;
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Models;
using WelviMex.Views.LiveUpdate;
using WelviMex.Views.Reminders;
using System;
using System.Collections.Generic;
using System.Windows;
using static Garrora.Settings;

namespace WelviMex.Controls_and_Objects.Services
{
    public class ReminderService
    {
/// <summary>
/// Acknowledgements are recorded per user, reminder ID, version number and due time before each
/// snooze or dismiss.
/// </summary>
ReminderAcknowledgement _reminderAcknowledgements;
        public ReminderAcknowledgement ReminderAcknowledgements => _reminderAcknowledgements;

        /// <summary>
        /// Each callback receives the new list and this service; the bool it returns is not read.
        /// </summary>
        List<Func<List<TReminder>, ReminderService, bool>> ReminderChangeSubscribers { get; set; }
        List<TReminder> ActiveReminders { get; set; }

        public ReminderService()
        {
            _reminderAcknowledgements = new ReminderAcknowledgement();
            ReminderChangeSubscribers = new List<Func<List<TReminder>, ReminderService, bool>>();
            ActiveReminders = new List<TReminder>();
        }

        public void AddSubscriber(Func<List<TReminder>, ReminderService, bool> subscriber)
        {
            ReminderChangeSubscribers.Add(subscriber);
        }

        public void UpdateReminders()
        {
            // From the user's due reminders, only those whose source is Certificate are kept.
            UpdateReminders(TReminder.GetMyDueReminders(TContext.Current.UserInfo.UserID).FindAll(o => o.ReminderSource == eReminderSource.Certificate));
        }
        public void UpdateReminders(List<TReminder> reminders)
        {

            // make a copy of the reminders
            ActiveReminders = new List<TReminder>(reminders);
            // Subscribers run in the order they were added and all receive the same copied list.
            foreach (var item in ReminderChangeSubscribers)
            {
                item.Invoke(ActiveReminders, this);
            }
        }

        internal int GetCount()
        {
            return ActiveReminders.Count;
        }

        public void SnoozeSingle(TReminder reminder, int mins)
        {
            if (reminder != null)
            {
                // A reminder with no due time is acknowledged with the current time.
                this._reminderAcknowledgements.AcknowledgeReminder(TContext.Current.UserInfo.UserID, reminder.ID, reminder.VersionNumber, reminder.ReminderDue ?? DateTime.Now);
                _reminderAcknowledgements.PurgeOldEntries();
                // Reload refreshes the record before snoozing. A reminder deleted in the meantime
                // raises RecordNotFoundException, which is ignored, so that snooze is skipped.
                try
                {
                    reminder.Reload();
                    reminder.DoSnooze(mins);
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                }
            }
        }

        public void DismissSingle(TReminder reminder)
        {
            if (reminder != null)
            {
                this._reminderAcknowledgements.AcknowledgeReminder(TContext.Current.UserInfo.UserID, reminder.ID, reminder.VersionNumber, reminder.ReminderDue ?? DateTime.Now);
                _reminderAcknowledgements.PurgeOldEntries();
                // The single snooze and dismiss do not refresh ActiveReminders, so subscribers see
                // the change only after a later UpdateReminders.
                reminder.DoDismiss();
            }
        }

        public void DismissAll()
        {
            // ActiveReminders is replaced only by UpdateReminders after the loop, so the list does
            // not change while it is being walked.
            foreach (var item in ActiveReminders)
            {
                this._reminderAcknowledgements.AcknowledgeReminder(TContext.Current.UserInfo.UserID, item.ID, item.VersionNumber, item.ReminderDue ?? DateTime.Now);
                item.DoDismiss();
            }
            _reminderAcknowledgements.PurgeOldEntries();
            UpdateReminders();
        }

        public void SnoozeAll(int mins)
        {
            foreach (var item in ActiveReminders)
            {
                this._reminderAcknowledgements.AcknowledgeReminder(TContext.Current.UserInfo.UserID, item.ID, item.VersionNumber, item.ReminderDue ?? DateTime.Now);
                try
                {
                    item.Reload();
                    item.DoSnooze(mins);
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                }
            }
            _reminderAcknowledgements.PurgeOldEntries();
            UpdateReminders();
        }

        public void OpenReminder(int id)
        {
            // Loads the certificate reminder by ID with the default read option and shows it in a
            // modal window.
            var win = new ReminderWindow(new CertificateReminderModel(new Garrora.Data.TCertificateReminder(id, TBase.DefaultReadOption)));
            win.ShowDialog();
        }
    }
}
