/*
 * Event data that carries a single message string, fixed when the object is constructed.
 */
using System;

namespace NORSAVEX.Utility
{
    public class MessageEventArgs : EventArgs
    {
        public string Message {
            get;
        }

        public MessageEventArgs(string message) {
            Message = message;
        }

    }
}
