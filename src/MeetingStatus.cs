namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// States a meeting answer can have.
    /// </summary>
    public enum MeetingStatus
    {
        None,
        Accepted,
        Declined
    }
}
