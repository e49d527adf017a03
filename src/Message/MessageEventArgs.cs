using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Message.Delegate
{
    /// <summary>
    /// A message for clients: its kind, its record, and the users it is addressed to.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(MessageType messageType, object record)
        {
            MessageType = messageType;
            Record = record;
        }

        public MessageType MessageType { get; }

        public object Record { get; }

        public List<Guid> ToUserIds { get; set; }
    }
}
