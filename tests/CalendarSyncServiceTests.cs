/*
 * Tests ICalendarSyncService using the statically imported Server helpers: each test builds
 * appointments, calls the service, then checks what was stored and which messages were raised.
 * TakeMessages returns the raised messages as (action, calendar id, sorted recipients) tuples,
 * which lets a test compare them as exact sequences. A test that only wants the messages from its
 * last step calls TakeMessages once beforehand and discards the result.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Core;
using PELDEBEX.ServerCluster.Object;
using Xunit;
using static PELDEBEX.ServerCluster.Calendar.Tests.Server;

namespace PELDEBEX.ServerCluster.Calendar.Tests
{
    /// <summary>
    /// The synchronisation jobs through ICalendarSyncService.
    /// </summary>
    public class CalendarSyncServiceTests
    {
        /// <summary>
        /// A fixed start lets expected times be written as offsets, such as Start.AddDays(1) for
        /// the changed occurrence.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2030, 5, 6, 9, 0, 0);

        private static ICalendarSyncService Sync() => Service();

        [Fact]
        public void Get_LeavesTheExceptionsOut_AndGetWithRecurrenceExceptionsTakesThem()
        {
            // Series yields a master plus two exceptions, Changed and Deleted; Changed originally
            // started one day after Start.
            var series = Series(Call(), Start);

            var plain = Sync().Get(series.Master.Calendar.Id);
            var full = Sync().GetWithRecurrenceExceptions(series.Master.Calendar.Id);

            Assert.Equal(series.Master.Calendar.RecurrenceId, plain.Recurrence.Id);
            // Plain Get keeps the recurrence id but leaves its exception list empty, while the
            // fuller call returns both exceptions.
            Assert.Empty(plain.Recurrence.RecurrenceExceptions);
            Assert.Equal(2, full.Recurrence.RecurrenceExceptions.Count);
        }

        [Fact]
        public void Save_TellsTheActingUserToo_AndAnOccurrenceResendsItsMaster()
        {
            var userId = Call();
            var ownerId = Guid.NewGuid();
            // Sharing the owner's calendar with the acting user is what makes both of them
            // expected recipients below.
            Do(access => CalendarOps.ShareCalendar(access, ownerId, userId));
            var calendarLong = Appointment(ownerId, Start, RecurrenceType.Pattern);
            calendarLong.NoteId = Guid.NewGuid();

            var master = Sync().Save(calendarLong, ItemNewFor(ownerId));
            // The occurrence is saved with no item-new argument and points at the master's
            // recurrence id; its save is expected to raise an Update for the master, not for
            // itself.
            var occurrence = Sync().Save(Appointment(ownerId, Start.AddDays(3), RecurrenceType.ChangedOccurrence, master.Calendar.RecurrenceId), null);

            // Setting NoteId before saving must produce exactly one note-to-calendar link on the
            // master.
            Assert.Equal(1, Links(new NoteToCalendarDao(), master.Calendar.Id, link => link.CalendarId));
            Assert.NotNull(Sync().Get(occurrence.Calendar.Id));
            // Create from the master save, then Update from the occurrence save, both addressed to
            // owner and user; sorting makes recipient order irrelevant.
            Assert.Equal(new[] { ("Create", master.Calendar.Id, Sorted(ownerId, userId)), ("Update", master.Calendar.Id, Sorted(ownerId, userId)) },
                TakeMessages());
        }

        [Fact]
        public void Save_ThatFails_RethrowsTheOriginalErrorAndLeavesNothing()
        {
            var userId = Call();
            var calendarLong = Appointment(userId, Start);
            // Null reminders make Save throw; the test expects that same exception type, no stored
            // appointment and no message.
            calendarLong.Reminders = null;

            Assert.Throws<NullReferenceException>(() => Sync().Save(calendarLong, ItemNewFor(userId)));

            Assert.Null(Sync().Get(calendarLong.Calendar.Id));
            Assert.Empty(TakeMessages());
        }

        [Fact]
        public void Update_TakesTheSyncedRecurrenceAndNewRelations_ThenSendsAnUpdate()
        {
            var userId = Call();
            var calendarLong = Appointment(userId, Start, RecurrenceType.Pattern);
            calendarLong.ItemRelations.Add(RelationTo(EntityType.Company));
            var master = Stored(calendarLong);
            var read = Sync().Get(master.Calendar.Id);
            // Changes are made on a fresh read, so Update must persist the new range and add the
            // Opportunity relation alongside the existing Company one.
            read.Recurrence.Range = RecurrenceRange.NoEndDate;
            read.ItemRelations.Add(RelationTo(EntityType.Opportunity, calendarId: master.Calendar.Id));

            Sync().Update(read);

            var updated = Sync().Get(master.Calendar.Id);
            Assert.Equal(RecurrenceRange.NoEndDate, updated.Recurrence.Range);
            // Ordering by enum value puts Opportunity before Company, so the comparison does not
            // depend on storage order.
            Assert.Equal(new[] { EntityType.Opportunity, EntityType.Company }, updated.ItemRelations.Select(ir => ir.LeftType).OrderBy(type => type));
            Assert.Equal(("Update", master.Calendar.Id, Sorted(userId)), Assert.Single(TakeMessages()));
        }

        [Fact]
        public void Delete_RemovesTheAppointmentAndLinks_AndWritesItsItemNewRowsBack()
        {
            var userId = Call();
            var calendarLong = Appointment(userId, Start);
            calendarLong.TaskId = Guid.NewGuid();
            var id = Sync().Save(calendarLong, ItemNewFor(userId)).Calendar.Id;
            var saved = With(access => CalendarOps.ReadItemNew(access, userId, id)).Timestamp;
            // Drains the Create from the save so that only the Delete message remains.
            TakeMessages();

            Sync().Delete(id);

            Assert.Null(Sync().Get(id));
            Assert.Equal(0, Links(new TaskToCalendarDao(), id, link => link.CalendarId));
            // The item-new row still exists after the delete, with a strictly later timestamp.
            Assert.True(With(access => CalendarOps.ReadItemNew(access, userId, id)).Timestamp > saved);
            Assert.Equal(("Delete", id, Sorted(userId)), Assert.Single(TakeMessages()));
        }

        [Fact]
        public void Lookups_FindTheMasterTheExceptionsAndAnAppointmentsValues()
        {
            var series = Series(Call(), Start);
            var recurrenceId = series.Master.Calendar.RecurrenceId;

            Assert.Equal(series.Master.Calendar.Id, Sync().GetAppointmentId(recurrenceId));
            // Both lists are sorted because the service returns exception ids in no guaranteed
            // order.
            Assert.Equal(new[] { series.Changed.Calendar.Id, series.Deleted.Calendar.Id }.OrderBy(id => id),
                Sync().GetRecurrenceExceptionIds(recurrenceId).OrderBy(id => id));
            Assert.Equal(Start.AddDays(1), Sync().GetOriginalStartTime(series.Changed.Calendar.Id));
            Assert.Equal(recurrenceId, Sync().GetRecurrenceId(series.Changed.Calendar.Id));
        }
    }
}
