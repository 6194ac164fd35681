/*
 * Event payload with a message type and text fixed at construction, plus a mutable Params
 * dictionary for extra values.
 */
using System.Collections.Generic;

namespace AiHub;

public class MessageNotifyEventArgs
{
    public string MessageType { get; }
    public string Message { get; }

    //扩展字段
    public Dictionary<string, object> Params { get; } = [];

    public MessageNotifyEventArgs(string messageType, string message)
    {
        this.MessageType = messageType;
        this.Message = message;
    }
}
