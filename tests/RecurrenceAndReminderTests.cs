/*
 * Tests RecurrenceOps and ReminderOps directly through an access, outside the sync service. Each
 * test stores its appointments through the Server helpers, calls one operation, then reads back to
 * check the stored recurrence or reminder rows. These are the rules that keep a calendar's
 * recurrence id and reminder list consistent with what the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static PELDEBEX.ServerCluster.Calendar.Tests.Server;

namespace PELDEBEX.ServerCluster.Calendar.Tests
{
    /// <summary>
    /// RecurrenceOps and ReminderOps: their reads, and the rules that keep a calendar's
    /// recurrence and reminders in step.
    /// </summary>
    public class RecurrenceAndReminderTests
    {
        private static readonly DateTime Start = new DateTime(2030, 9, 2, 9, 0, 0);

        [Fact]
        public void ReadAll_GivesTheUsersRecurrencesAndTheCalendarsReminders()
        {
            var userId = Call();
            var master = Stored(Appointment(userId, Start, RecurrenceType.Pattern));
            var plain = Appointment(userId, Start);
            plain.Reminders.Add(new Reminder { TimeBeforeStart = 10 });
            var plainId = Stored(plain).Calendar.Id;

            // Only the pattern appointment owns a recurrence, so the user has exactly one, the
            // master's.
            Assert.Equal(master.Calendar.RecurrenceId, Assert.Single(With(access => RecurrenceOps.ReadAll(access, userId))).Id);
            Assert.Equal(10, Assert.Single(With(access => ReminderOps.ReadAll(access, plainId))).TimeBeforeStart);
        }

        [Fact]
        public void GetUpcomingReminders_TakesAReminderOnceNowPlusItsLeadTimePassesTheStart()
        {
            var userId = Call();
            // Stores an appointment starting at start with one reminder of the given lead time and
            // returns that reminder's id.
            Guid ReminderAt(DateTime start, int minutes)
            {
                var calendarLong = Appointment(userId, start);
                calendarLong.Reminders.Add(new Reminder { TimeBeforeStart = minutes });
                return Stored(calendarLong).Reminders[0].Id;
            }
            var now = DateTime.UtcNow;
            // A reminder is due once now plus its lead passes the start: starting in 10 minutes
            // with a 15-minute lead gives now+15 > now+10, so it is due.
            var due = ReminderAt(now.AddMinutes(10), 15);
            // Starting in 20 minutes with a 15-minute lead gives now+15 < now+20, so it is not yet
            // due.
            var notYet = ReminderAt(now.AddMinutes(20), 15);
            // A start a day ago with no lead is already passed, so it is still returned.
            var past = ReminderAt(now.AddDays(-1), 0);

            // Other tests' reminders may also be due, so the checks below use Contains rather than
            // exact lists.
            var upcoming = With(access => ReminderOps.GetUpcomingReminders(access)).Select(reminder => reminder.Id).ToList();

            Assert.Contains(due, upcoming);
            Assert.Contains(past, upcoming);
            Assert.DoesNotContain(notYet, upcoming);
        }

        [Fact]
        public void ReminderUpdate_UpdatesInsertsAndDeletesToMatchTheList()
        {
            var userId = Call();
            var calendarLong = Appointment(userId, Start);
            calendarLong.Reminders.Add(new Reminder { TimeBeforeStart = 10 });
            calendarLong.Reminders.Add(new Reminder { TimeBeforeStart = 20 });
            var id = Stored(calendarLong).Calendar.Id;
            var kept = calendarLong.Reminders[0];
            // The 20-minute reminder is left out of the new list, so Update must delete it, change
            // kept to 5 and insert added.
            kept.TimeBeforeStart = 5;
            var added = new Reminder { Id = Guid.NewGuid(), CalendarId = id, TimeBeforeStart = 60 };

            Do(access => ReminderOps.Update(access, id, new List<Reminder> { kept, added }));
            var afterUpdate = With(access => ReminderOps.ReadAll(access, id)).OrderBy(reminder => reminder.TimeBeforeStart);
            // An empty list removes every reminder of the calendar.
            Do(access => ReminderOps.Update(access, id, new List<Reminder>()));

            Assert.Equal(new[] { (kept.Id, 5), (added.Id, 60) }, afterUpdate.Select(reminder => (reminder.Id, reminder.TimeBeforeStart)));
            Assert.Empty(With(access => ReminderOps.ReadAll(access, id)));
        }

        [Fact]
        public void RecurrenceUpdate_AddsUpdatesAndRemovesTheRecurrence_AndAnOccurrenceKeepsItsLink()
        {
            var userId = Call();
            var plain = Stored(Appointment(userId, Start)).Calendar;
            var master = Stored(Appointment(userId, Start, RecurrenceType.Pattern));
            // The occurrence is never stored; it only carries the master's recurrence id.
            var occurrence = Appointment(userId, Start, RecurrenceType.ChangedOccurrence, master.Calendar.RecurrenceId).Calendar;
            Recurrence Read(Guid id) => With(access => RecurrenceBase.Read(access, id));
            Guid Update(Calendar oldCalendar, Recurrence recurrence) => With(access => RecurrenceOps.Update(access, oldCalendar, recurrence));

            // The plain appointment had no recurrence, so passing one adds it and returns the new
            // id.
            var addedId = Update(plain, new Recurrence { StartTime = Start, Range = RecurrenceRange.NoEndDate });
            master.Recurrence.Range = RecurrenceRange.NoEndDate;
            var updatedId = Update(master.Calendar, master.Recurrence);
            // A changed occurrence with a null recurrence keeps the master's recurrence id instead
            // of removing it.
            var occurrenceId = Update(occurrence, null);
            // For the master, null removes the recurrence and returns Guid.Empty; the later Read
            // confirms it is gone.
            var removedId = Update(master.Calendar, null);

            Assert.Equal(RecurrenceRange.NoEndDate, Read(addedId).Range);
            Assert.Equal(master.Calendar.RecurrenceId, updatedId);
            Assert.Equal(master.Calendar.RecurrenceId, occurrenceId);
            Assert.Equal(Guid.Empty, removedId);
            Assert.Null(Read(master.Calendar.RecurrenceId));
        }
    }
}
