/*
 * Runs one appointment through the calendar service from end to end. It saves the appointment with
 * a reminder and an opportunity link, reads it back and moves it a day. It then lists this week's
 * appointments straight from the database, deletes the appointment and prints what is waiting on
 * the message server queue. The service is built from the four link DAOs and a relation listener
 * that only prints, after the caller's id and calendar privilege are put in the context header.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Core;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.MyHttpContext;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace Example
{
    /// <summary>
    /// Plays the server for the calendar module: one call by a user who holds the calendar
    /// privilege, through the module's own calls.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var userId = Guid.NewGuid();
            // Both headers are set before the service is built or called, so every call below runs
            // as this user with the calendar privilege.
            ContextHeader.SetHeader(Modules.UserId, userId);
            ContextHeader.SetHeader(Modules.Calendar, true);

            ICalendarService service = new CalendarService(new OpportunityToCalendarDao(), new NoteToCalendarDao(),
                new TaskToCalendarDao(), new PhoneToCalendarDao(), new PrintingRelationMessageService());

            // Days back to Monday: (DayOfWeek + 6) % 7 maps Monday to 0 and Sunday to 6. On a
            // Wednesday (3) it gives 2, so monday is two days earlier, at midnight.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            // Save returns the stored appointment, whose Calendar.Id is the key for every later
            // step.
            var saved = service.Save(new CalendarLong
            {
                Calendar = new Calendar { OwnerId = userId, Subject = "Planning", StartTime = monday.AddHours(9), EndTime = monday.AddHours(10) },
                Reminders = new List<Reminder> { new Reminder { TimeBeforeStart = 15 } },
                ItemRelations = new List<ItemRelation>(),
                OpportunityId = Guid.NewGuid()
            }, new ItemNew { UserId = userId, IsKnown = true });
            Console.WriteLine("Saved {0}", saved.Calendar.Id);

            var read = service.Get(saved.Calendar.Id);
            Console.WriteLine("Read '{0}' at {1}, reminder {2} minutes before", read.Calendar.Subject, read.Calendar.StartTime, read.Reminders[0].TimeBeforeStart);

            // Both ends move by one day, so the appointment keeps its one-hour length, and Update
            // writes the changed object back.
            read.Calendar.StartTime = read.Calendar.StartTime.AddDays(1);
            read.Calendar.EndTime = read.Calendar.EndTime.AddDays(1);
            service.Update(read);
            Console.WriteLine("Moved to {0}", read.Calendar.StartTime);

            using (var access = Access.NewAccess(Constants.Database))
            {
                // The window runs from Monday to the next Monday, so the moved appointment, now on
                // Tuesday at nine, still falls inside it.
                foreach (var calendarLong in CalendarOps.ReadAllCalendarLong(access, userId, monday, monday.AddDays(7)))
                    Console.WriteLine("This week: '{0}' at {1}, {2} reminder(s)", calendarLong.Calendar.Subject, calendarLong.Calendar.StartTime, calendarLong.Reminders.Count);
            }

            service.Delete(saved.Calendar.Id);
            // After Delete, Get gives null for the same id.
            Console.WriteLine("Deleted; read back: {0}", service.Get(saved.Calendar.Id) == null ? "nothing" : "still there");

            // Receive takes each message off the queue, so whatever this prints is consumed.
            var queue = new MessageQueue(Constants.ToMessageServerMsmqName);
            for (var message = queue.Receive(); message != null; message = queue.Receive())
                Console.WriteLine("Message server queue, {0}: {1}", message.Label, message.Body);
        }

        /// <summary>
        /// Relation listener that prints each notice the service sends about newly related items.
        /// </summary>
        private class PrintingRelationMessageService : IRelationMessageService
        {
            public void OnSaved(Entity entity, ItemType itemType, IList<Guid> ids)
            {
                Console.WriteLine("Related {0} {1} to {2} {3}", entity.EntityType, entity.Id, itemType, string.Join(", ", ids));
            }
        }
    }
}
