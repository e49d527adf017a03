/*
 * Declares get, save, update and delete operations for CalendarLong records identified by Guid.
 */
using System;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.ServerCluster.Calendar
{
    public interface ICalendarService
    {
        CalendarLong Get(Guid id);

        /// <summary>
        /// When omitted, replicationMode defaults to false.
        /// </summary>
        CalendarLong Save(CalendarLong calendarLong, ItemNew itemNew, bool replicationMode = false);

        CalendarLong Update(CalendarLong calendarLong);

        void Delete(Guid calendarId);
    }
}
