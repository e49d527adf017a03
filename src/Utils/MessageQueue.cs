namespace PELDEBEX.Utils.Common
{
    /// <summary>
    /// Labels of the messages sent to the message server.
    /// </summary>
    public static class MessageQueue
    {
        public const string ToClients = "ToClients";
    }
}
