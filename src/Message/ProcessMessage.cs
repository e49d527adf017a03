using System.Text.Json;
using System.Text.Json.Serialization;

namespace PELDEBEX.ServerCluster.Message.Delegate
{
    public static class ProcessMessage
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Serializes the message to JSON and sends it, under the label, to the message server's
        /// queue.
        /// </summary>
        public static void SendMessage(string queueName, string label, MessageEventArgs messageEventArgs)
        {
            new System.Messaging.MessageQueue(queueName).Send(JsonSerializer.Serialize(messageEventArgs, _options), label);
        }
    }
}
