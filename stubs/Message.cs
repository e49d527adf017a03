// Stand-in for a message of the message server's MSMQ queue (see MessageQueue.cs).
namespace System.Messaging
{
    public class Message
    {
        public string Label { get; set; }

        public object Body { get; set; }
    }
}
