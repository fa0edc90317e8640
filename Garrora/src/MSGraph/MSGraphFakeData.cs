/*
 * Builds in-memory calendar test items with dates relative to the local DateTime.Today, so results
 * shift with the run day. GetFakeData returns five MSGraphAppointment items spread 0, 7, 14, 21
 * and 29 days ahead, one for each case: single all-day, two-day, timed, recurring and changed
 * occurrence. GetFakeDataMS returns a single Microsoft.Graph.Event in the SDK's string-based date
 * form. Each call builds new lists and objects, and the two methods share no state.
 */
using System;
using System.Collections.Generic;

namespace Garrora.MSGraph
{
    class MSGraphFakeData
    {
        public static List<MSGraphAppointment> GetFakeData()
        {
            List<MSGraphAppointment> appoints = new List<MSGraphAppointment>() { new MSGraphAppointment()
                {
                    // A single-day all-day item carries the same Start and End. The two-day item
                    // below instead ends one day after it starts.
                    Subject = "One day item",
                    AllDay = true,
                    Start = DateTime.Today,
                    End = DateTime.Today
                }
            };
            //Two day item
            appoints.Add(new MSGraphAppointment()
            {
                Subject = "Two day item",
                AllDay = true,
                Start = DateTime.Today.AddDays(7),
                End = DateTime.Today.AddDays(8)
            });
            //Item with times
            appoints.Add(new MSGraphAppointment()
            {
                Subject = "Item with times",
                AllDay = false,
                Start = DateTime.Today.AddDays(14).AddHours(8),
                End = DateTime.Today.AddDays(14).AddHours(17).AddMinutes(30),
            });
            //Recurring item
            appoints.Add(new MSGraphAppointment()
            {
                Subject = "Recurring item",
                Recurring = true,
                AllDay = true,
                Start = DateTime.Today.AddDays(21),
                End = DateTime.Today.AddDays(21),
            });
            //Changed recurring item
            appoints.Add(new MSGraphAppointment()
            {
                Subject = "Changed recurring item",
                Recurring = true,
                IsChangedOccurrence = true,
                AllDay = true,
                Start = DateTime.Today.AddDays(29),
                End = DateTime.Today.AddDays(29),
            });

            return appoints;
        }

        /// <summary>
        /// Equivalent of the first fake item in Graph SDK form, where dates are strings plus a time
        /// zone name rather than DateTime values.
        /// </summary>
        public static List<Microsoft.Graph.Event> GetFakeDataMS()
        {
            var appoints = new List<Microsoft.Graph.Event>() { new Microsoft.Graph.Event()
                {
                    // The format "yyyy-MM-ddTHH:mm:ss" on DateTime.Today always yields a midnight
                    // time such as "…T00:00:00". That local date is labelled with the time zone
                    // "GMT".
                    Subject = "One day item",
                    IsAllDay = true,
                    Start = new Microsoft.Graph.DateTimeTimeZone(){
                         TimeZone = "GMT", DateTime = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss") },
                    End = new Microsoft.Graph.DateTimeTimeZone()
                    {
                        TimeZone = "GMT",DateTime = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss")}
                }
            };
            return appoints;
        }
    }
}
