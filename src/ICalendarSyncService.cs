/*
 * Declares get, save, update and delete calendar operations, plus lookups that relate recurrence
 * Guids to appointment ids, original start times and recurrence exception ids.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.ServerCluster.Calendar
{
    public interface ICalendarSyncService
    {
        CalendarLong Get(Guid id);

        CalendarLong GetWithRecurrenceExceptions(Guid id);

        /// <summary>
        /// Unlike ICalendarService.Save, this Save has no replicationMode parameter.
        /// </summary>
        CalendarLong Save(CalendarLong calendarLong, ItemNew itemNew);

        CalendarLong Update(CalendarLong calendarLong);

        void Delete(Guid calendarId);

        Guid GetAppointmentId(Guid recurrenceId);

        DateTime GetOriginalStartTime(Guid id);

        Guid GetRecurrenceId(Guid id);

        IList<Guid> GetRecurrenceExceptionIds(Guid recurrenceId);
    }
}
