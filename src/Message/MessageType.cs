namespace PELDEBEX.ServerCluster.Message.Delegate
{
    /// <summary>
    /// Kinds of message the message delegate handles.
    /// </summary>
    public enum MessageType
    {
        Calendar
    }
}
