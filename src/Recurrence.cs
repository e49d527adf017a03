using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// The span of a series, with its changed and deleted occurrences once read.
    /// </summary>
    public class Recurrence
    {
        public Guid Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public RecurrenceRange Range { get; set; }

        public bool IsRemoved { get; set; }

        public IList<RecurrenceException> RecurrenceExceptions { get; set; } = new List<RecurrenceException>();
    }
}
