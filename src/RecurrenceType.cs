namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// An appointment's place in a series. Pattern is the series' master appointment, which holds
    /// the recurrence; ChangedOccurrence and DeletedOccurrence are its exceptions.
    /// </summary>
    public enum RecurrenceType
    {
        Null,
        Pattern,
        MasterOccurrence,
        ChangedOccurrence,
        DeletedOccurrence
    }
}
