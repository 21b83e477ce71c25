// Stand-in for the host program's event and trace services (ReflectionStudio.Core.Events):
// just what LANROREN calls. Every status, info and error text goes out through
// EventDispatcher.OnMessage, which the screen's EventLog lists.
using System;

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType
    {
        StartOp,
        OperationUpdate
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }

    public class EventDispatcher
    {
        private static readonly EventDispatcher instance = new EventDispatcher();
        public static EventDispatcher Instance
        {
            get { return instance; }
        }
        public event EventHandler<MessageEventArgs> OnMessage;

        public void RaiseMessage(string message)
        {
            EventHandler<MessageEventArgs> handler = OnMessage;
            if (handler != null)
            {
                handler(this, new MessageEventArgs(message));
            }
        }
        public void RaiseStatus(string message, StatusEventType type)
        {
            RaiseMessage(type + " " + message);
        }
    }

    public static class Tracer
    {
        public static void Info(string title, string message)
        {
            EventDispatcher.Instance.RaiseMessage(title + ": " + message);
        }
        public static void Error(string stackTrace, Exception ex)
        {
            EventDispatcher.Instance.RaiseMessage(ex.Message + Environment.NewLine + stackTrace);
        }
    }
}
