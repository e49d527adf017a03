using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using System.Text.Json;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Core;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.MyHttpContext;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;

// The message-server stand-in is one queue per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.ServerCluster.Calendar.Tests
{
    /// <summary>
    /// Plays the server around the module: the call's context, the service with the project's link
    /// DAOs, the test database, and the messages that reached the message-server queue.
    /// </summary>
    internal static class Server
    {
        /// <summary>
        /// Starts a call by a new user, with or without the calendar privilege, and returns the user.
        /// </summary>
        public static Guid Call(bool privilege = true)
        {
            var userId = Guid.NewGuid();
            ContextHeader.SetHeader(Modules.UserId, userId);
            ContextHeader.SetHeader(Modules.Calendar, privilege);
            TakeMessages();
            return userId;
        }

        public static CalendarService Service(IRelationMessageService relations = null)
        {
            return new CalendarService(new OpportunityToCalendarDao(), new NoteToCalendarDao(), new TaskToCalendarDao(),
                new PhoneToCalendarDao(), relations ?? new Relations());
        }

        public static T With<T>(Func<Access, T> read)
        {
            using (var access = Access.NewAccess(Constants.Database))
            {
                return read(access);
            }
        }

        public static void Do(Action<Access> write)
        {
            using (var access = Access.NewAccess(Constants.Database))
            {
                write(access);
            }
        }

        public static CalendarLong Appointment(Guid ownerId, DateTime start, RecurrenceType type = RecurrenceType.Null, Guid recurrenceId = default)
        {
            return new CalendarLong
            {
                Calendar = new Calendar
                {
                    OwnerId = ownerId, Subject = "Meeting", StartTime = start, EndTime = start.AddHours(1),
                    RecurrenceType = type, RecurrenceId = recurrenceId, OriginalDate = start
                },
                Recurrence = type == RecurrenceType.Pattern
                    ? new Recurrence { StartTime = start, EndTime = start.AddDays(30), Range = RecurrenceRange.EndByDate }
                    : null,
                Reminders = new List<Reminder>(),
                ItemRelations = new List<ItemRelation>()
            };
        }

        public static ItemNew ItemNewFor(Guid userId, bool isRead = false)
        {
            return new ItemNew { UserId = userId, ItemType = ItemType.Calendar, Direction = ItemDirection.In, IsRead = isRead };
        }

        /// <summary>
        /// Stores an appointment as the module does, with an item-new row for its owner.
        /// </summary>
        public static CalendarLong Stored(CalendarLong calendarLong)
        {
            return With(access => CalendarOps.Insert(access, calendarLong, ItemNewFor(calendarLong.Calendar.OwnerId)));
        }

        /// <summary>
        /// A master appointment of a series, with one changed and one deleted occurrence.
        /// </summary>
        public static (CalendarLong Master, CalendarLong Changed, CalendarLong Deleted) Series(Guid ownerId, DateTime start)
        {
            var master = Stored(Appointment(ownerId, start, RecurrenceType.Pattern));
            var changed = Appointment(ownerId, start.AddDays(1).AddHours(2), RecurrenceType.ChangedOccurrence, master.Calendar.RecurrenceId);
            changed.Calendar.OriginalDate = start.AddDays(1);
            changed.Reminders.Add(new Reminder { TimeBeforeStart = 5 });
            Stored(changed);
            var deleted = Stored(Appointment(ownerId, start.AddDays(2), RecurrenceType.DeletedOccurrence, master.Calendar.RecurrenceId));
            return (master, changed, deleted);
        }

        public static ItemRelation RelationTo(EntityType type, Guid id = default, Guid calendarId = default)
        {
            return new ItemRelation { LeftType = type, LeftId = id == default ? Guid.NewGuid() : id, RightType = ItemType.Calendar, RightId = calendarId };
        }

        /// <summary>
        /// The link rows of one kind that point at an appointment.
        /// </summary>
        public static int Links<T>(LinkDao<T> dao, Guid calendarId, Func<T, Guid> calendarIdOf)
        {
            return With(access => dao.GetQuery().Count(link => calendarIdOf(link) == calendarId));
        }

        /// <summary>
        /// Takes every message off the message-server queue: its kind, appointment and recipients.
        /// </summary>
        public static List<(string Type, Guid CalendarId, string To)> TakeMessages()
        {
            var queue = new MessageQueue(Constants.ToMessageServerMsmqName);
            var messages = new List<(string, Guid, string)>();
            for (var message = queue.Receive(); message != null; message = queue.Receive())
            {
                Assert.Equal(PELDEBEX.Utils.Common.MessageQueue.ToClients, message.Label);
                var root = JsonDocument.Parse((string)message.Body).RootElement;
                var record = root.GetProperty("Record");
                messages.Add((record.GetProperty("Type").GetString(), record.GetProperty("Calendar").GetProperty("Id").GetGuid(),
                    Sorted(root.GetProperty("ToUserIds").EnumerateArray().Select(id => id.GetGuid()).ToArray())));
            }
            return messages;
        }

        /// <summary>
        /// Users as a message's recipients are compared.
        /// </summary>
        public static string Sorted(params Guid[] ids) => string.Join(" ", ids.OrderBy(id => id));

        /// <summary>
        /// Records what the service tells the server about related items.
        /// </summary>
        public class Relations : IRelationMessageService
        {
            public List<(EntityType Type, Guid Id, Guid[] Ids)> Saved { get; } = new List<(EntityType, Guid, Guid[])>();

            public void OnSaved(Entity entity, ItemType itemType, IList<Guid> ids)
            {
                Saved.Add((entity.EntityType, entity.Id, ids.ToArray()));
            }
        }
    }
}
