/*
 * Fetches diary tasks and turns them into all-day appointments. BuildTasks combines an optional
 * user or group filter, a visibility rule based on the current user's contact, and a date-overlap
 * test. It queries XTask with the columns that BuildAppointments reads and returns only the task
 * list, leaving DisplayFields unset. BuildAppointments maps each task that has a start date onto
 * the default resource, titled with its Subject.
 */
using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garrora.Scheduler
{
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
    public class XTaskHelper
    {
        /// <summary>
        /// Unlike the reminder helper, the appearance ID comes before the resource ID here.
        /// </summary>
        public List<TAppointment> BuildAppointments(List<XTask> xTasks, System.Drawing.Font defaultFont, int defaultAppearenceID, int defaultResourceID)
        {
            List<TAppointment> appointments = new List<TAppointment>();

            if (xTasks != null)
            {
                foreach (XTask task in xTasks)
                {
                    // Tasks with no StartDate are left out of the returned list.
                    if (task.StartDate.HasValue)
                    {
                        // With no DueDate the appointment ends on its start; a task starting on
                        // the 3rd with no due date spans just the 3rd.
                        TAppointment appointment = new TAppointment(defaultFont,task.StartDate.Value,task.DueDate.HasValue ? task.DueDate.Value : task.StartDate.Value);
                        appointments.Add(appointment);
                        
                        appointment.AllDay = true;
                        appointment.Description = task.Description_PlainText;
                        appointment.ApperanceID = defaultAppearenceID;
                        appointment.ResourceID = defaultResourceID;
                        appointment.Subject = task.Subject;
                    }
                }
            }

            return appointments;
        }
        public DiaryHelperPackageXTask BuildTasks(TBase userOrGroup, DateTime start, DateTime end)
        {
            // With no logged-in user this stays 0, so the ownership test below matches ContactID
            // 0.
            int currentContactID = 0;
            if (TContext.Current.UserInfo.User != null)
                currentContactID = TContext.Current.UserInfo.User.ContactID;

            TSearchCriteriaGroup searchCriteriaGroup1 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // A null argument, or one that is neither TUser nor TGroup, adds no user filter.
            if (userOrGroup != null)
            {
                if (userOrGroup is TUser)
                    searchCriteriaGroup1.Items.Add(new TSearchCriteriaItem("ID|(int)|_USER_User|ID", eSearchOperator.EQUALS, ((TUser)userOrGroup).ID));
                else if (userOrGroup is TGroup)
                    searchCriteriaGroup1.Items.Add(new TSearchCriteriaItem("GroupID|(int)|_USER_User|GroupID", eSearchOperator.EQUALS, ((TGroup)userOrGroup).ID));
            }

            // A task passes if it belongs to the current contact or is not private.
            TSearchCriteriaGroup pGroup = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            pGroup.Items.Add(new TSearchCriteriaItem("ContactID|(int)|Task|ContactID", eSearchOperator.EQUALS, currentContactID));
            pGroup.Items.Add(new TSearchCriteriaItem("Private|(bool)|Task|Private", eSearchOperator.EQUALS, false));

            searchCriteriaGroup1.Items.Add(pGroup);

            // Catches tasks overlapping the window: group 3 takes those starting or due within it,
            // and group 4 takes those spanning it. With window 10 to 12, a task from 11 to 30
            // matches group 3 and one from 5 to 20 matches group 4.
            TSearchCriteriaGroup searchCriteriaGroup2 = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            TSearchCriteriaGroup searchCriteriaGroup3 = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            TSearchCriteriaGroup searchCriteriaGroup4 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup3.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Task|StartDate", eSearchOperator.BETWEEN, start, end));
            searchCriteriaGroup3.Items.Add(new TSearchCriteriaItem("Due Date|(datetime)|Task|DueDate", eSearchOperator.BETWEEN, start, end));
            searchCriteriaGroup4.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Task|StartDate", eSearchOperator.LESS_THAN_EQUAL_TO, start));
            searchCriteriaGroup4.Items.Add(new TSearchCriteriaItem("Due Date|(datetime)|Task|DueDate", eSearchOperator.MORE_THAN_EQUAL_TO, end));
            searchCriteriaGroup2.Items.Add(searchCriteriaGroup3);
            searchCriteriaGroup2.Items.Add(searchCriteriaGroup4);
            searchCriteriaGroup1.Items.Add(searchCriteriaGroup2);

            // Includes every field BuildAppointments reads, plus Private, ContactID and Complete.
            List<string> stringList = new List<string>();
            stringList.Add("StartDate");
            stringList.Add("DueDate");
            stringList.Add("Private");
            stringList.Add("Complete");
            stringList.Add("ContactID");
            stringList.Add("Description_PlainText");
            stringList.Add("Subject");
            
            List<XTask> getList = new XTask().GetList<XTask>(stringList, searchCriteriaGroup1, "");
            // DisplayFields stays null because task titles come straight from Subject.
            return new DiaryHelperPackageXTask() { Tasks = getList};
        }
    }
}
