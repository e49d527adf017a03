/*
 * Exercises CalendarOps' static reads and writes against the database. Each test starts from Call,
 * whose returned id serves as the acting user, and stores appointments through the Appointment,
 * Series and Stored helpers. Reads run inside With, whose lambda receives an Access and whose
 * result is handed back. Times are measured from the fixed Start, and each test makes fresh ids,
 * so rows left by other tests do not match its filters.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;
using static PELDEBEX.ServerCluster.Calendar.Tests.Server;

namespace PELDEBEX.ServerCluster.Calendar.Tests
{
    /// <summary>
    /// The public static calls that the rest of the server makes.
    /// </summary>
    public class CalendarOpsTests
    {
        private static readonly DateTime Start = new DateTime(2030, 7, 1, 9, 0, 0);

        [Fact]
        public void ReadAll_GivesTheOwnersAppointmentsAfterATime_WithTheUsersItemNewFields()
        {
            var userId = Call();
            var before = Stored(Appointment(userId, Start.AddDays(-1)));
            var after = Stored(Appointment(userId, Start.AddDays(1)));

            // Of the two appointments, one a day before Start and one a day after, only the later
            // passes the time filter. Single also shows that no row is duplicated.
            var calendar = Assert.Single(With(access => CalendarOps.ReadAll(access, userId, Start, userId)));

            Assert.Equal(after.Calendar.Id, calendar.Id);
            // A non-empty ItemNewId shows that the user's own ItemNew row was joined in.
            Assert.NotEqual(Guid.Empty, calendar.ItemNewId);
            Assert.Equal(ItemDirection.In, calendar.ItemNewDirection);
            // Without a start time the earlier appointment comes back too, and the predicate form
            // of Single checks that it appears exactly once.
            Assert.Equal(before.Calendar.Id, Assert.Single(With(access => CalendarOps.ReadAll(access, userId, userId)), c => c.Id == before.Calendar.Id).Id);
        }

        [Fact]
        public void ReadItemNew_GivesTheUsersRowForTheAppointment()
        {
            var userId = Call();
            var id = Stored(Appointment(userId, Start)).Calendar.Id;

            // ReadItemNew matches on both the user and the appointment.
            var itemNew = With(access => CalendarOps.ReadItemNew(access, userId, id));

            Assert.Equal((id, userId, ItemType.Calendar), (itemNew.ItemId, itemNew.UserId, itemNew.ItemType));
            // A user with no row for the appointment gets null rather than an error.
            Assert.Null(With(access => CalendarOps.ReadItemNew(access, Guid.NewGuid(), id)));
        }

        [Fact]
        public void LoadAllItemNew_GivesTheUsersRowsStampedAfterTheLastSync_WithRemovedAppointmentsMarked()
        {
            var userId = Call();
            var before = Stored(Appointment(userId, Start)).Calendar.Id;
            // lastSync is the stamp of the first appointment's own row. Since that row is absent
            // from the expected set, the filter must be strictly later than lastSync.
            var lastSync = With(access => CalendarOps.ReadItemNew(access, userId, before)).Timestamp;
            var after = Stored(Appointment(userId, Start.AddDays(1))).Calendar.Id;
            var removed = Stored(Appointment(userId, Start.AddDays(2))).Calendar.Id;
            // Deleting after lastSync restamps the row and marks it removed, which is how a
            // removed appointment reaches a syncing client.
            With(access => CalendarOps.DeleteSyncedItem(access, removed));
            // An appointment of another owner checks that the rows are limited to this user.
            Stored(Appointment(Guid.NewGuid(), Start));

            var itemNews = With(access => CalendarOps.LoadAllItemNew(access, userId, lastSync));

            // Both sides are sorted because the order of the result is not what is being tested.
            Assert.Equal(new[] { after, removed }.OrderBy(id => id), itemNews.Select(i => i.ItemId).OrderBy(id => id));
            Assert.All(itemNews, i => Assert.Equal((userId, ItemType.Calendar), (i.UserId, i.ItemType)));
            Assert.False(itemNews.Single(i => i.ItemId == after).IsRemoved);
            Assert.True(itemNews.Single(i => i.ItemId == removed).IsRemoved);
        }

        [Fact]
        public void GetStatuses_GivesTheUsersBusyTimesInARange()
        {
            var userId = Call();
            var calendarLong = Appointment(userId, Start);
            // A distinct visual status shows that the value is copied through to the result.
            calendarLong.Calendar.VisualStatusId = 2;
            Stored(calendarLong);
            // Five days on lies outside the queried range, which runs from an hour before Start to
            // a day after, so only the first appointment counts.
            Stored(Appointment(userId, Start.AddDays(5)));

            var status = Assert.Single(With(access => CalendarOps.GetStatuses(access, userId, Start.AddHours(-1), Start.AddDays(1))));

            Assert.Equal((userId, Start, Start.AddHours(1), 2), (status.OwnerId, status.StartTime, status.EndTime, status.VisualStatusId));
        }

        [Fact]
        public void GetRecurrentCalendars_ReadsTheSeriesTheUserSeesInFull()
        {
            var userId = Call();
            var series = Series(userId, Start);
            // The plain appointment is not recurrent and must not appear, and Single also shows
            // the exceptions are not returned as series of their own.
            Stored(Appointment(userId, Start));

            var calendarLong = Assert.Single(With(access => CalendarOps.GetRecurrentCalendars(access, userId)));

            Assert.Equal(series.Master.Calendar.Id, calendarLong.Calendar.Id);
            // The master comes back with both exceptions loaded, not just its own row.
            Assert.Equal(2, calendarLong.Recurrence.RecurrenceExceptions.Count);
        }

        [Fact]
        public void IndexUpkeep_FlagsListsAndMarksAnAppointment()
        {
            Call();
            // Owned by an unrelated id, since the index calls look across all appointments. The
            // finally block deletes it whatever the asserts do.
            var id = Stored(Appointment(Guid.NewGuid(), new DateTime(2999, 1, 1))).Calendar.Id;
            try
            {
                // Before the flag is set, the appointment is not listed as needing an index.
                Assert.DoesNotContain(id, With(access => CalendarOps.GetAllRequireIndexCalendarIds(access)));

                Do(access =>
                {
                    CalendarOps.SetReIndexFlag(access, id);
                    CalendarOps.UpdateIndexField(access, id);
                });

                Assert.Contains(id, With(access => CalendarOps.GetAllRequireIndexCalendarIds(access)));
                // The flagged appointment is also among those GetCalendarsForIndex returns for the
                // ReIndex method.
                Assert.Contains(id, With(access => CalendarOps.GetCalendarsForIndex(access, DBIndexUpdateMethod.ReIndex)).Select(index => index.Id));
                Assert.Equal("Complete", With(access =>
                {
                    // Reads Index_Field straight from the table to see what UpdateIndexField
                    // stored.
                    access.Query("SELECT Index_Field FROM Calendar WHERE Id = @id", new Parameters { { "@id", id } });
                    return DataBroker.LoadListOne<string>(access);
                }));
            }
            finally
            {
                Do(access => Calendar.Delete(access, id));
            }
        }

        [Fact]
        public void SetPrivacyStatus_MarksTheAppointmentPrivate()
        {
            var userId = Call();
            var id = Stored(Appointment(userId, Start)).Calendar.Id;

            // The owner marks the appointment private, and the stored row is read back to confirm
            // it.
            Do(access => CalendarOps.SetPrivacyStatus(access, userId, id, true));

            Assert.True(With(access => Calendar.Read(access, id)).IsPrivate);
        }

        [Fact]
        public void Sharing_ListsSubscribersAndOwnersUntilUnshared()
        {
            var ownerId = Call();
            var subscriberId = Guid.NewGuid();

            // Sharing goes one way: the owner lists the subscriber, and the subscriber lists the
            // owner.
            Do(access => CalendarOps.ShareCalendar(access, ownerId, subscriberId));
            Assert.Equal(new[] { subscriberId }, With(access => CalendarOps.GetSubscribers(access, ownerId)));
            Assert.Equal(new[] { ownerId }, With(access => CalendarOps.GetSharedCalendarOwnerIDs(access, subscriberId)));

            // Unsharing removes the pair, so the owner is left with no subscribers.
            Do(access => CalendarOps.UnShareCalendar(access, ownerId, subscriberId));
            Assert.Empty(With(access => CalendarOps.GetSubscribers(access, ownerId)));
        }

        [Fact]
        public void ReadAllByUid_AndUpdateMeetingStatus_FindTheAppointmentByItsUid()
        {
            var userId = Call();
            // A fresh Uid string makes the read by Uid match only this appointment.
            var uid = Guid.NewGuid().ToString();
            var calendarLong = Appointment(userId, Start);
            calendarLong.Calendar.Uid = uid;
            var id = Stored(calendarLong).Calendar.Id;

            // The status is written by Uid rather than by Id, and reading back by Uid shows it
            // landed on the same row.
            Do(access => CalendarOps.UpdateMeetingStatus(access, uid, MeetingStatus.Accepted));

            var calendar = Assert.Single(With(access => CalendarOps.ReadAll(access, uid)));
            Assert.Equal((id, MeetingStatus.Accepted), (calendar.Id, calendar.MeetingStatus));
        }

        [Fact]
        public void ReadAllForAnEntity_TakesEachOfItsFourBranches_AndReadTopLatestTheNewest()
        {
            var userId = Call();
            var companyId = Guid.NewGuid();
            var contactId = Guid.NewGuid();
            var caseId = Guid.NewGuid();
            var dashboardId = Guid.NewGuid();
            // A contact owned by the user, and a Business relation from the company to that
            // contact, let the company branch reach the contact's appointments.
            With(access => access.ExecuteCommand(
                @"INSERT INTO Contact (Id, OwnerId) VALUES (@contactId, @userId);
                  INSERT INTO EntityRelation (Id, Type, LeftType, LeftId, RightType, RightId)
                  VALUES (@id, 'Business', 'Company', @companyId, 'Contact', @contactId)",
                new Parameters { { "@contactId", contactId }, { "@userId", userId }, { "@id", Guid.NewGuid() }, { "@companyId", companyId } }, 30));
            // Stores an appointment at the given time with the given relations and returns its Id.
            Guid Related(DateTime start, params ItemRelation[] relations)
            {
                var calendarLong = Appointment(userId, start);
                foreach (var relation in relations)
                    calendarLong.ItemRelations.Add(relation);
                return Stored(calendarLong).Calendar.Id;
            }
            // The first appointment is tied to both the company and the dashboard, the next two to
            // the contact and the case. The last is tied to the company but sits sixty days on,
            // outside the read window.
            var ofCompany = Related(Start, RelationTo(EntityType.Company, companyId), RelationTo(EntityType.Dashboard, dashboardId));
            var ofContact = Related(Start.AddHours(2), RelationTo(EntityType.Contact, contactId));
            var ofCase = Related(Start.AddHours(4), RelationTo(EntityType.Case, caseId));
            var latestOfCompany = Related(Start.AddDays(60), RelationTo(EntityType.Company, companyId));
            // Reads one level for entity under parent within a day either side of Start, sorted by
            // Id so order plays no part.
            Guid[] Read(Entity entity, Entity parent) => With(access => CalendarOps.ReadAll(access, entity, parent, EntityLevel.One,
                Start.AddDays(-1), Start.AddDays(1), userId)).Select(calendar => calendar.Id).OrderBy(id => id).ToArray();
            var company = new Entity(EntityType.Company, companyId);
            var dashboard = new Entity(EntityType.Dashboard, dashboardId);

            // With the dashboard as parent, only the appointment related to both comes back.
            Assert.Equal(new[] { ofCompany }, Read(company, dashboard));
            // Without a parent, the company branch adds the contact's appointment through the
            // Business relation, while the sixty-day one falls outside the window.
            Assert.Equal(new[] { ofCompany, ofContact }.OrderBy(id => id), Read(company, null));
            Assert.Equal(new[] { ofCase }, Read(new Entity(EntityType.Case, caseId), null));
            Assert.Equal(new[] { ofContact }, Read(new Entity(EntityType.Contact, contactId), null));
            // ReadTopLatest has no time window and puts the newest first, so top 1 is the
            // sixty-day appointment.
            Assert.Equal(new[] { latestOfCompany }, With(access => CalendarOps.ReadTopLatest(access, company, null, 1)).Select(c => c.Id));
            // With the dashboard as parent, a top of 5 still yields only the one appointment tied
            // to both.
            Assert.Equal(new[] { ofCompany }, With(access => CalendarOps.ReadTopLatest(access, company, dashboard, 5)).Select(c => c.Id));
        }

        [Fact]
        public void ReadAllCalendarLong_GivesEachSeriesOnceWithItsExceptions_AndNoExceptionAtTheTop()
        {
            var userId = Call();
            var series = Series(userId, Start);
            // The relations are added straight onto the master and onto the changed exception, so
            // each must come back on its own appointment.
            Do(access => ItemRelationOps.Insert(access, new[] { RelationTo(EntityType.Company, calendarId: series.Master.Calendar.Id),
                RelationTo(EntityType.Contact, calendarId: series.Changed.Calendar.Id) }));
            var plain = Appointment(userId, Start.AddHours(5));
            plain.Reminders.Add(new Reminder { TimeBeforeStart = 15 });
            plain.ItemRelations.Add(RelationTo(EntityType.Phone));
            var plainId = Stored(plain).Calendar.Id;

            // The window, from a day before Start to a week after, covers both the series and the
            // plain appointment.
            var calendarLongs = With(access => CalendarOps.ReadAllCalendarLong(access, userId, Start.AddDays(-1), Start.AddDays(7)));

            // Exceptions are not returned at the top level; only the master and the plain
            // appointment are.
            Assert.Equal(new[] { series.Master.Calendar.Id, plainId }.OrderBy(id => id), calendarLongs.Select(c => c.Calendar.Id).OrderBy(id => id));
            var master = calendarLongs.Single(c => c.Calendar.Id == series.Master.Calendar.Id);
            // Sorting by OriginalDate puts the changed exception before the deleted one in this
            // series.
            var exceptions = master.Recurrence.RecurrenceExceptions.OrderBy(exception => exception.OriginalDate).ToList();
            Assert.Equal(new[] { series.Changed.Calendar.Id, series.Deleted.Calendar.Id }, exceptions.Select(e => e.CalendarLong.Calendar.Id));
            // The changed exception carries its own reminder and relation, not the master's.
            Assert.Equal(5, Assert.Single(exceptions[0].CalendarLong.Reminders).TimeBeforeStart);
            Assert.Equal(EntityType.Company, Assert.Single(master.ItemRelations).LeftType);
            Assert.Equal(EntityType.Contact, Assert.Single(exceptions[0].CalendarLong.ItemRelations).LeftType);
            Assert.True(exceptions[1].Deleted);
            var plainLong = calendarLongs.Single(c => c.Calendar.Id == plainId);
            // A non-recurrent appointment has a null Recurrence rather than an empty one.
            Assert.Null(plainLong.Recurrence);
            Assert.Equal(15, Assert.Single(plainLong.Reminders).TimeBeforeStart);
            Assert.Equal(EntityType.Phone, Assert.Single(plainLong.ItemRelations).LeftType);
        }

        [Fact]
        public void DeleteSyncedItem_SoftDeletesTheAppointmentAndStampsItsItemNewRows()
        {
            var userId = Call();
            var id = Stored(Appointment(userId, Start)).Calendar.Id;
            var saved = With(access => CalendarOps.ReadItemNew(access, userId, id)).Timestamp;

            // DeleteSyncedItem returns the appointment flagged as removed, and the row stays in
            // the table, since Read still finds it.
            var deleted = With(access => CalendarOps.DeleteSyncedItem(access, id));

            Assert.True(deleted.IsRemoved);
            Assert.True(With(access => Calendar.Read(access, id)).IsRemoved);
            var itemNew = With(access => CalendarOps.ReadItemNew(access, userId, id));
            Assert.True(itemNew.IsRemoved);
            // Deletion restamps the user's ItemNew row, which is what LoadAllItemNew picks up
            // after a sync.
            Assert.True(itemNew.Timestamp > saved);
            Do(access =>
            {
                // An unknown Id gives null instead of throwing.
                Assert.Null(CalendarOps.DeleteSyncedItem(access, Guid.NewGuid()));
                // A removed appointment can still be marked private.
                CalendarOps.SetPrivacyStatus(access, userId, id, true);
            });
            Assert.True(With(access => Calendar.Read(access, id)).IsPrivate);
        }
    }
}
