/*
 * Drives saving, reading, updating and deleting appointments through ICalendarService as built by
 * the Service helper. After each call it checks the database rows, the link DAOs, the relation
 * notices recorded by Relations, and the messages collected by TakeMessages. Each message is read
 * as its type, the appointment Id and the sorted recipients. Two local classes make the relation
 * listener and the phone link DAO throw, to show what a failed step undoes and what it leaves
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Core;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common.ExceptionHandler;
using Xunit;
using static PELDEBEX.ServerCluster.Calendar.Tests.Server;

namespace PELDEBEX.ServerCluster.Calendar.Tests
{
    /// <summary>
    /// The appointment jobs through ICalendarService.
    /// </summary>
    public class CalendarServiceTests
    {
        private static readonly DateTime Start = new DateTime(2030, 3, 4, 9, 0, 0);

        [Fact]
        public void Save_StoresTheAppointmentWithItsPartsAndLinks_ThenTellsTheOwnerAndSubscribers()
        {
            var userId = Call();
            var ownerId = Guid.NewGuid();
            var subscriberId = Guid.NewGuid();
            Do(access =>
            {
                CalendarOps.ShareCalendar(access, ownerId, subscriberId);
                // The caller is subscribed to the owner as well, yet the message checked below
                // goes only to the owner and the other subscriber.
                CalendarOps.ShareCalendar(access, ownerId, userId);
            });
            var relations = new Relations();
            var calendarLong = Appointment(ownerId, Start, RecurrenceType.Pattern);
            calendarLong.Reminders.Add(new Reminder { TimeBeforeStart = 10 });
            calendarLong.ItemRelations.Add(RelationTo(EntityType.Company));
            calendarLong.OpportunityId = Guid.NewGuid();
            calendarLong.PhoneId = Guid.NewGuid();

            // Saved under the owner's ItemNew, while the caller is a different user.
            var id = Service(relations).Save(calendarLong, ItemNewFor(ownerId)).Calendar.Id;

            var read = Service().Get(id);
            Assert.Equal(Start.AddDays(30), read.Recurrence.EndTime);
            Assert.Equal(10, Assert.Single(read.Reminders).TimeBeforeStart);
            Assert.Equal(EntityType.Company, Assert.Single(read.ItemRelations).LeftType);
            Assert.NotNull(With(access => CalendarOps.ReadItemNew(access, ownerId, id)));
            // There is one link row for each id set on the appointment: opportunity and phone get
            // one each, note and task none.
            Assert.Equal(1, Links(new OpportunityToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(1, Links(new PhoneToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(0, Links(new NoteToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(0, Links(new TaskToCalendarDao(), id, link => link.CalendarId));
            // Relations are reported opportunity first and phone second, each listing just the new
            // appointment's Id.
            Assert.Equal(new[] { EntityType.Opportunity, EntityType.Phone }, relations.Saved.Select(saved => saved.Type));
            Assert.All(relations.Saved, saved => Assert.Equal(new[] { id }, saved.Ids));
            // There is a single Create message, and the caller, though subscribed, is not among
            // its recipients.
            Assert.Equal(("Create", id, Sorted(ownerId, subscriberId)), Assert.Single(TakeMessages()));
        }

        [Fact]
        public void Save_ThatFails_LeavesNothingAndCarriesTheTransactionMessage()
        {
            var userId = Call();
            var relations = new Relations();
            var calendarLong = Appointment(userId, Start, RecurrenceType.Pattern);
            calendarLong.OpportunityId = Guid.NewGuid();
            calendarLong.PhoneId = Guid.NewGuid();
            // Phone links refuse to save, so Save fails part way through its work.
            var service = new CalendarService(new OpportunityToCalendarDao(), new NoteToCalendarDao(), new TaskToCalendarDao(),
                new FailingPhoneLinks(), relations);

            var error = Assert.Throws<TransactionException>(() => service.Save(calendarLong, ItemNewFor(userId)));

            // The failure is wrapped with the caller's id, the method name and the service name,
            // and the DAO's own error is kept as InnerException.
            Assert.Equal(CheckRights.GetTransactionExceptionMessage(userId, "Save", nameof(CalendarService)), error.Message);
            Assert.IsType<InvalidOperationException>(error.InnerException);
            // These reads use the ids found on calendarLong after the failed Save, and nothing is
            // stored under any of them.
            Assert.Null(Service().Get(calendarLong.Calendar.Id));
            Assert.Null(With(access => RecurrenceBase.Read(access, calendarLong.Calendar.RecurrenceId)));
            Assert.Null(With(access => CalendarOps.ReadItemNew(access, userId, calendarLong.Calendar.Id)));
            Assert.Equal(0, Links(new OpportunityToCalendarDao(), calendarLong.Calendar.Id, link => link.CalendarId));
            // A save that rolled back sends no relation notice and no message.
            Assert.Empty(relations.Saved);
            Assert.Empty(TakeMessages());
        }

        [Fact]
        public void Save_WhoseRelationNotificationFails_StillGivesBackTheStoredAppointmentAndItsMessage()
        {
            var userId = Call();
            // Every relation notice throws, yet both save paths still return normally.
            var service = Service(new FailingRelations());
            var calendarLong = Appointment(userId, Start);
            calendarLong.NoteId = Guid.NewGuid();
            var synced = Appointment(userId, Start);
            synced.NoteId = Guid.NewGuid();

            var id = service.Save(calendarLong, ItemNewFor(userId)).Calendar.Id;
            // The same object also serves as ICalendarSyncService, and its Save behaves the same
            // way here.
            var syncedId = ((ICalendarSyncService)service).Save(synced, ItemNewFor(userId)).Calendar.Id;

            Assert.NotNull(Service().Get(id));
            Assert.NotNull(Service().Get(syncedId));
            // Each save still sends its own Create message.
            Assert.Equal(new[] { "Create", "Create" }, TakeMessages().Select(message => message.Type));
        }

        [Fact]
        public void Get_ReadsTheSeriesWithItsExceptions_AndAnUnknownIdGivesNull()
        {
            var userId = Call();
            var series = Series(userId, Start);

            var read = Service().Get(series.Master.Calendar.Id);

            // Sorting by OriginalDate puts the changed exception first and the deleted one second.
            var exceptions = read.Recurrence.RecurrenceExceptions.OrderBy(exception => exception.OriginalDate).ToList();
            Assert.Equal(2, exceptions.Count);
            Assert.False(exceptions[0].Deleted);
            Assert.Equal(5, Assert.Single(exceptions[0].CalendarLong.Reminders).TimeBeforeStart);
            Assert.True(exceptions[1].Deleted);
            // A deleted exception carries no reminder list at all: null, not empty.
            Assert.Null(exceptions[1].CalendarLong.Reminders);
            Assert.Null(Service().Get(Guid.NewGuid()));
        }

        [Fact]
        public void Update_MakesTheStoredAppointmentFollowTheGivenOne()
        {
            var userId = Call();
            var ownerId = Guid.NewGuid();
            var oldComment = new BinaryFile();
            var newComment = new BinaryFile();
            var calendarLong = Appointment(ownerId, Start);
            // The old comment is stored as a file row, so that the update's removal of it can be
            // seen.
            calendarLong.Calendar.CommentId = With(access => EntityDao<BinaryFile>.Insert(access, oldComment));
            calendarLong.Reminders.Add(new Reminder { TimeBeforeStart = 10 });
            calendarLong.Reminders.Add(new Reminder { TimeBeforeStart = 20 });
            calendarLong.ItemRelations.Add(RelationTo(EntityType.Note));
            // Written directly with IsRead set, so the update's effect on the ItemNew flags can be
            // seen.
            var id = With(access => CalendarOps.Insert(access, calendarLong, ItemNewFor(ownerId, isRead: true))).Calendar.Id;

            var read = Service().Get(id);
            read.Calendar.CommentId = With(access => EntityDao<BinaryFile>.Insert(access, newComment));
            read.Calendar.RecurrenceType = RecurrenceType.Pattern;
            read.Recurrence = new Recurrence { StartTime = Start, Range = RecurrenceRange.NoEndDate };
            var kept = read.Reminders.Single(reminder => reminder.TimeBeforeStart == 10);
            kept.TimeBeforeStart = 15;
            // The 20-minute reminder is left out of the new list, so Update must delete it, while
            // the kept one changes to 15 and a 30-minute one is added.
            read.Reminders = new List<Reminder> { kept, new Reminder { CalendarId = id, TimeBeforeStart = 30 } };
            // The note relation is flagged as removed and a task relation is added in the same
            // update.
            read.ItemRelations[0].IsRemoved = true;
            read.ItemRelations.Add(RelationTo(EntityType.Task, calendarId: id));
            Service().Update(read);

            var updated = Service().Get(id);
            // Replacing CommentId deletes the old file row.
            Assert.Null(With(access => EntityDao<BinaryFile>.Read(access, oldComment.Id)));
            Assert.Equal(RecurrenceRange.NoEndDate, updated.Recurrence.Range);
            Assert.Equal(new[] { 15, 30 }, updated.Reminders.Select(reminder => reminder.TimeBeforeStart).OrderBy(minutes => minutes));
            // The relation flagged IsRemoved no longer reads back; only the task relation does.
            Assert.Equal(EntityType.Task, Assert.Single(updated.ItemRelations).LeftType);
            var itemNew = With(access => CalendarOps.ReadItemNew(access, ownerId, id));
            Assert.True(itemNew.IsKnown);
            // After the update the owner's row is still known but unread again.
            Assert.False(itemNew.IsRead);
            // The Update message goes to the owner alone.
            Assert.Equal(("Update", id, Sorted(ownerId)), Assert.Single(TakeMessages()));
        }

        [Fact]
        public void Update_OfASeriesWithoutItsRecurrence_RemovesTheRecurrenceAndTheOldExceptions()
        {
            var userId = Call();
            var series = Series(userId, Start);
            var read = Service().Get(series.Master.Calendar.Id);
            // Clearing both the recurrence type and the Recurrence object turns the series into a
            // single appointment.
            read.Calendar.RecurrenceType = RecurrenceType.Null;
            read.Recurrence = null;

            Service().Update(read);

            // The appointment loses its RecurrenceId, the recurrence row is removed, and both
            // exception appointments are gone.
            Assert.Equal(Guid.Empty, Service().Get(read.Calendar.Id).Calendar.RecurrenceId);
            Assert.Null(With(access => RecurrenceBase.Read(access, series.Master.Calendar.RecurrenceId)));
            Assert.Null(Service().Get(series.Changed.Calendar.Id));
            Assert.Null(Service().Get(series.Deleted.Calendar.Id));
        }

        [Fact]
        public void Delete_RemovesTheAppointmentAndItsLinks_AndAnUnknownIdDoesNothing()
        {
            var userId = Call();
            var calendarLong = Appointment(userId, Start);
            calendarLong.OpportunityId = Guid.NewGuid();
            calendarLong.NoteId = Guid.NewGuid();
            calendarLong.TaskId = Guid.NewGuid();
            calendarLong.PhoneId = Guid.NewGuid();
            // Every kind of link is set, so Delete has four link rows to clear.
            var id = Service().Save(calendarLong, ItemNewFor(userId)).Calendar.Id;
            // Takes the Create message off first, so the Single below sees only the Delete.
            TakeMessages();

            Service().Delete(id);
            // Deleting an unknown Id neither throws nor sends a message.
            Service().Delete(Guid.NewGuid());

            Assert.Null(Service().Get(id));
            Assert.Equal(0, Links(new OpportunityToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(0, Links(new NoteToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(0, Links(new TaskToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(0, Links(new PhoneToCalendarDao(), id, link => link.CalendarId));
            Assert.Equal(("Delete", id, Sorted(userId)), Assert.Single(TakeMessages()));
        }

        [Fact]
        public void WithoutTheCalendarPrivilege_NoAppointmentIsReadOrMade()
        {
            // The appointment is stored under a privileged call before switching to a user without
            // the privilege.
            var id = Stored(Appointment(Call(), Start)).Calendar.Id;
            var userId = Call(privilege: false);
            // The expected message names the denied user, the check and the Calendar class.
            var message = CheckRights.GetAuthorizationExceptionMessage(userId, "Calendar_ValidatePrivilege", nameof(Calendar));

            Assert.Equal(message, Assert.Throws<AuthorizationException>(() => Service().Get(id)).Message);
            // Even building an appointment through the helper throws, so the check does not wait
            // for a service call.
            Assert.Equal(message, Assert.Throws<AuthorizationException>(() => Appointment(userId, Start)).Message);
        }

        /// <summary>
        /// Relation listener that always throws, for the saves that must still succeed.
        /// </summary>
        private class FailingRelations : IRelationMessageService
        {
            public void OnSaved(Entity entity, ItemType itemType, IList<Guid> ids) => throw new InvalidOperationException("The listener is down.");
        }

        /// <summary>
        /// Phone link DAO whose Save throws InvalidOperationException while its other members throw
        /// NotSupportedException, so the inner type asserted above comes from Save.
        /// </summary>
        private class FailingPhoneLinks : IPhoneToCalendarDao
        {
            public void Save(PhoneToCalendar link) => throw new InvalidOperationException("The phone link is refused.");

            public IQueryable<PhoneToCalendar> GetQuery() => throw new NotSupportedException();

            public void Delete(Guid id) => throw new NotSupportedException();
        }
    }
}
