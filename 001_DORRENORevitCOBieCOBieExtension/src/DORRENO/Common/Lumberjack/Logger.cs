using System;
using System.Diagnostics;
using System.IO;

namespace DORRENO.Common.Lumberjack
{
    /// <summary>
    /// Writes timestamped lines to "fileName.log" in the given folder through an RDTraceListener,
    /// which also echoes each line to Trace. The file is started afresh for each session.
    /// </summary>
    public class Logger
    {
        private readonly TraceSource _source;
        private string _lastLine;

        public Logger(string folder, string fileName, string appName)
        {
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch
            {
                // The listener then writes to a temporary file instead.
            }
            _source = new TraceSource(appName, SourceLevels.All);
            _source.Listeners.Clear();
            _source.Listeners.Add(new RDTraceListener(Path.Combine(folder, fileName + ".log")));
        }

        /// <summary>
        /// A line equal to the one before it (same code and text) is left out unless
        /// forceDuplicate is set.
        /// </summary>
        public void AddLine(string text, string code = "", bool forceDuplicate = false)
        {
            string line = (string.IsNullOrEmpty(code) ? string.Empty : "[" + code + "] ") + text;
            if (!forceDuplicate && line == _lastLine)
                return;
            _lastLine = line;
            _source.TraceEvent(TraceEventType.Information, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line);
            _source.Flush();
        }
    }
}
