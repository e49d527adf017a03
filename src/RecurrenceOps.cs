/*
 * Reads and writes the recurrence series behind appointments through RecurrenceBase. ReadAll loads
 * the series a user reaches. Update chooses insert, delete, update or no write from the
 * appointment's stored RecurrenceType and the incoming series, and returns the resulting
 * recurrence id.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Calendar
{
	public class RecurrenceOps
    {
		public static IList<Recurrence> ReadAll(Access access, Guid userId)
        {
            var parameters = new Parameters();
            parameters.Add("userId", userId);
			return RecurrenceBase.LoadAll(access, Queries.Recurrence.RecurrenceFromUserQuery, parameters);
        }

        /// <summary>
        /// Cases by old type: Null with a series inserts it and returns the new id. Pattern with
        /// null deletes the old series and returns Guid.Empty. Pattern or MasterOccurrence with a
        /// series updates it and returns its Id. ChangedOccurrence or DeletedOccurrence writes
        /// nothing and returns the old RecurrenceId. Other pairs, such as MasterOccurrence with
        /// null, write nothing and return Guid.Empty.
        /// </summary>
        public static Guid Update(Access access, Calendar oldCalendar, Recurrence recurrence)
        {
            var recurrenceId = Guid.Empty;

            //Adding new recurrence
            if (oldCalendar.RecurrenceType == RecurrenceType.Null && recurrence != null)
                recurrenceId = RecurrenceBase.Insert(access, recurrence);

            //Removing existing recurrence (should in theory throw exception)
            if (oldCalendar.RecurrenceType == RecurrenceType.Pattern && recurrence == null)
                RecurrenceBase.Delete(access, oldCalendar.RecurrenceId);

            //Updating existing recurrence
            if (oldCalendar.RecurrenceType == RecurrenceType.Pattern || oldCalendar.RecurrenceType == RecurrenceType.MasterOccurrence)
                if (recurrence != null)
                {
                    RecurrenceBase.Update(access, recurrence);
                    recurrenceId = recurrence.Id;
                }

            //Cannot move between nulls to non nulls and change the relationship
            if (oldCalendar.RecurrenceType == RecurrenceType.ChangedOccurrence ||
                oldCalendar.RecurrenceType == RecurrenceType.DeletedOccurrence)
                return oldCalendar.RecurrenceId;

            return recurrenceId;
        }
    }
}
