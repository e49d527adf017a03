using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// An appointment. A plain one has RecurrenceType Null and the empty RecurrenceId; the rows of
    /// a series share the series' RecurrenceId.
    /// </summary>
    public class Calendar : CalendarBase
    {
        public Guid Id { get; set; }

        public Guid OwnerId { get; set; }

        public string Subject { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public Guid RecurrenceId { get; set; }

        public RecurrenceType RecurrenceType { get; set; }

        /// <summary>
        /// For an occurrence of a series, the start it had in the series.
        /// </summary>
        public DateTime OriginalDate { get; set; }

        /// <summary>
        /// The BinaryFile that holds the appointment's comment, or empty.
        /// </summary>
        public Guid CommentId { get; set; }

        public bool IsPrivate { get; set; }

        public MeetingStatus MeetingStatus { get; set; }

        public int VisualStatusId { get; set; }

        public string Uid { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime ModifiedOn { get; set; }

        public bool IsRemoved { get; set; }
    }
}
