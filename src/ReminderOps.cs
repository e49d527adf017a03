/*
 * Keeps an appointment's stored reminders in step with a caller's list, and finds reminders that
 * are due. Update loads the stored set with ReadAll, matches incoming reminders by Id, and issues
 * the inserts, updates and deletes needed. GetUpcomingReminders filters the joined
 * reminder-and-start-time rows in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Calendar
{
    public static class ReminderOps
    {
        public static IList<Reminder> ReadAll(Access access, Guid calendarId)
        {
            var parameters = new Parameters();
            parameters.Add("calendarId", calendarId);
            return ReminderBase.LoadAll(access, Queries.Reminder.ListAllRemindersFromCalendarQuery, parameters);
        }

        public static void Update(Access access, Guid calendarId, IList<Reminder> reminders)
        {
            // The stored reminders are indexed by Id so each incoming one can be matched;
            // ToDictionary throws if two stored rows share an Id.
            var oldDictionary = ReadAll(access, calendarId).ToDictionary(reminder => reminder.Id);

            foreach (var reminder in reminders)
            {
                Reminder oldReminder;
                // An empty or unknown Id is inserted, and the new Id is written back onto the
                // caller's object. A matched Id is removed from the dictionary, so a second
                // incoming reminder with the same Id is inserted as new.
                if (reminder.Id != Guid.Empty && oldDictionary.TryGetValue(reminder.Id, out oldReminder))
                {
                    if (oldReminder != reminder)
                        ReminderBase.Update(access, reminder);

                    oldDictionary.Remove(reminder.Id);
                }
                else
                    reminder.Id = ReminderBase.Insert(access, reminder);
            }
            // Whatever is left was absent from the incoming list and is deleted, so an empty list
            // deletes every stored reminder.
            foreach (var reminder in oldDictionary.Values)
                ReminderBase.Delete(access, reminder.Id);
        }

        public static IList<CalendarReminder> GetUpcomingReminders(Access access)
        {
            var parameters = new Parameters();
            var reminders = EntityDao.LoadAll<CalendarReminder>(access, Queries.Reminder.ListAllUpcomingReminders, parameters);
            var upcomingReminders = new List<CalendarReminder>();
            
            foreach (var reminder in reminders)
            {
                var startTime = reminder.StartTime;
                var timeToRemind = TimeSpan.FromMinutes(reminder.TimeBeforeStart);
                // A reminder counts as due once its lead time has been reached, and there is no
                // lower bound, so past appointments stay in. For a 10:00 start with
                // TimeBeforeStart 15, at 09:50 the sum is 10:05, which is after 10:00, so it is
                // kept; at 09:40 the sum is 09:55, so it is not.
                if (DateTime.UtcNow.Add(timeToRemind) > startTime)
                    upcomingReminders.Add(reminder);
            }
            return upcomingReminders;
        }
    }
}
