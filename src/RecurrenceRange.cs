namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// Whether a series ends at its recurrence's EndTime.
    /// </summary>
    public enum RecurrenceRange
    {
        NoEndDate,
        EndByDate
    }
}
