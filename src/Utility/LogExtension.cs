/*
 * Writes a message as trace information with the local time to milliseconds in front; a null
 * message becomes N/A.
 */
using System;
using System.Diagnostics;

namespace NORSAVEX.Utility
{
    internal static class LogExtension
    {
        internal static void TraceMessage(this string message)
        {
            string text = DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + (message ?? "N/A");
            Trace.TraceInformation(text);
        }
    }
}
