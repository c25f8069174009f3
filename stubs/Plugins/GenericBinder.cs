// Stand-in for the host's plug-in SDK: the base of the step binders and the host's event log.
using System;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins
{
    /// <summary>
    /// Base of the binders that carry a step's settings. The host attaches the running step's
    /// context, through which the binders expand variables in their settings.
    /// </summary>
    public class GenericBinder
    {
        public string SessionName { get; set; }

        /// <summary>The running step, attached by the host before the step runs.</summary>
        public IRuntimeContext Context { get; set; }
    }

    public static class AmPluginComponent
    {
        /// <summary>The host writes to the system event log; here the entry goes to standard error.</summary>
        public static void WriteToWindowsLog(int eventId, string message)
        {
            Console.Error.WriteLine($"[event {eventId}] {message}");
        }
    }
}
