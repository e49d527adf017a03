/*
 * Tests the data access layer: Calendar's static insert, read, update, delete and LoadAll methods,
 * plus transactions and DataBroker. With passes an access to its lambda and returns the lambda's
 * result, while Do only runs the lambda. The last test opens its own Access to control the
 * transaction directly.
 */
using System;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using Xunit;
using static PELDEBEX.ServerCluster.Calendar.Tests.Server;

namespace PELDEBEX.ServerCluster.Calendar.Tests
{
    /// <summary>
    /// The data access layer under the calendar module.
    /// </summary>
    public class DatabaseTests
    {
        private static Calendar NewCalendar(Guid ownerId, int hour)
        {
            // The hour argument gives each row a distinct start time, which the ordering test
            // relies on.
            return new Calendar { OwnerId = ownerId, Subject = "Call", StartTime = new DateTime(2031, 1, 1, hour, 0, 0), RecurrenceType = RecurrenceType.Pattern };
        }

        [Fact]
        public void AnEntity_IsInsertedReadUpdatedAndDeleted()
        {
            var calendar = NewCalendar(Call(), 9);

            // Insert returns the id; the assertion checks that it is the entity's own Id.
            var id = With(access => Calendar.Insert(access, calendar));
            var read = With(access => Calendar.Read(access, id));
            read.Subject = "Moved";
            read.IsPrivate = true;
            Do(access => Calendar.Update(access, read));
            var updated = With(access => Calendar.Read(access, id));
            Do(access => Calendar.Delete(access, updated));

            Assert.Equal(calendar.Id, id);
            // Uid was never set, so it must read back as null.
            Assert.Equal((calendar.OwnerId, calendar.StartTime, RecurrenceType.Pattern, null), (read.OwnerId, read.StartTime, read.RecurrenceType, read.Uid));
            Assert.Equal(("Moved", true), (updated.Subject, updated.IsPrivate));
            // After Delete, Read returns null rather than throwing.
            Assert.Null(With(access => Calendar.Read(access, id)));
        }

        [Fact]
        public void LoadAllWithTop_GivesAtMostTopRowsInTheQuerysOrder()
        {
            var ownerId = Call();
            Do(access =>
            {
                for (var hour = 8; hour < 11; hour++)
                    Calendar.Insert(access, NewCalendar(ownerId, hour));
            });

            // Three rows at hours 8, 9 and 10 sorted descending, capped at 2, must give 10 then 9.
            var top = With(access => Calendar.LoadAll(access, 2, "SELECT * FROM Calendar WHERE OwnerId = @ownerId ORDER BY StartTime DESC",
                new Parameters { { "ownerId", ownerId } }, 30));

            Assert.Equal(new[] { 10, 9 }, new[] { top[0].StartTime.Hour, top[1].StartTime.Hour });
            Assert.Equal(2, top.Count);
        }

        [Fact]
        public void ARollback_LeavesNothing_AndDataBrokerReadsTheFirstColumn()
        {
            var calendar = NewCalendar(Call(), 9);
            using (var access = Access.NewAccess(Constants.Database))
            {
                // Only a rolled-back insert is tested here, so the count query below must find no
                // row.
                access.BeginTransaction();
                Calendar.Insert(access, calendar);
                access.RollbackTransaction();

                access.Query("SELECT COUNT(*) FROM Calendar WHERE Id = @id", new Parameters { { "@id", calendar.Id } });
                // LoadListOne reads the first column of the first row; COUNT(*) yields 0.
                Assert.Equal(0, DataBroker.LoadListOne<int>(access));
                access.Query("SELECT Id FROM Calendar WHERE Id = @id", new Parameters { { "@id", calendar.Id } });
                // With no matching row, the Guid read comes back as Guid.Empty.
                Assert.Equal(Guid.Empty, DataBroker.LoadListOne<Guid>(access));
            }
        }
    }
}
