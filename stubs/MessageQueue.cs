// Stand-in for the message server's MSMQ queue, which this machine cannot have. It is not the
// real queue: each named queue lives in this process only and keeps its messages, label and body,
// in the order they were sent, until a reader takes them back with Receive.
using System.Collections.Concurrent;

namespace System.Messaging
{
    public class MessageQueue
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<Message>> _queues =
            new ConcurrentDictionary<string, ConcurrentQueue<Message>>(StringComparer.OrdinalIgnoreCase);

        private readonly ConcurrentQueue<Message> _messages;

        public MessageQueue(string path)
        {
            _messages = _queues.GetOrAdd(path, _ => new ConcurrentQueue<Message>());
        }

        public void Send(object body, string label)
        {
            _messages.Enqueue(new Message { Body = body, Label = label });
        }

        /// <summary>
        /// Takes the oldest message off the queue, or gives null where the queue is empty.
        /// </summary>
        public Message Receive()
        {
            return _messages.TryDequeue(out var message) ? message : null;
        }
    }
}
