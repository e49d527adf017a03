using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// An appointment with its recurrence, reminders and relations, and the items it is made from;
    /// an empty item id means none.
    /// </summary>
    public class CalendarLong
    {
        public Calendar Calendar { get; set; }

        public Recurrence Recurrence { get; set; }

        public IList<Reminder> Reminders { get; set; }

        public IList<ItemRelation> ItemRelations { get; set; }

        public Guid OpportunityId { get; set; }

        public Guid NoteId { get; set; }

        public Guid TaskId { get; set; }

        public Guid PhoneId { get; set; }
    }
}
