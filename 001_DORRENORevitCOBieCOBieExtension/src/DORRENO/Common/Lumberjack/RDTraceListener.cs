/*
 * A text-writer trace listener whose TraceEvent overrides send each message to its own file writer
 * and also through the static Trace class to the registered listeners.
 */
using System.Diagnostics;
using System.IO;

namespace DORRENO.Common.Lumberjack
{
    public class RDTraceListener : TextWriterTraceListener
    {
        public RDTraceListener(string fileName)
        {
            try
            {
                this.Writer = new StreamWriter(fileName);

            }
            catch
            {
                // Any exception opening the requested file sends output to a new temporary file
                // instead.
                this.Writer = new StreamWriter(Path.GetTempFileName());
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            this.WriteLine("");
            Trace.WriteLine("");
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            Trace.WriteLine(message);
            this.WriteLine(message);

        }
    }
}
