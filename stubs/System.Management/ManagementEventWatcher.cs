// Stand-in for WMI's process traces (Win32_ProcessStartTrace / Win32_ProcessStopTrace) in
// System.Management, which Mono only has as NotImplementedException. Only what the agent calls:
// the watcher polls the Linux process table (/proc) and raises EventArrived for each process whose
// name fits the query's LIKE pattern when it appears (start trace) or goes away (stop trace).
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// Unlike WMI's traces, which report every process start or stop, the watcher here compares
    /// /proc snapshots taken 500 ms apart, so a process that starts and ends between two polls
    /// raises no event.
    /// </summary>
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementEventWatcher
    {
        private const int PollMilliseconds = 500;
        private readonly bool startTrace;
        private readonly Regex namePattern;
        private Timer timer;
        private Dictionary<int, string> running;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            Match match = Regex.Match(query.QueryString,
                @"FROM\s+Win32_Process(Start|Stop)Trace\s+WHERE\s+ProcessName\s+LIKE\s+'([^']*)'", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                // The real ManagementEventWatcher accepts any query here and reports a bad one
                // only when it is started, while this stub throws ArgumentException from the
                // constructor.
                throw new ArgumentException("Only process start/stop traces by ProcessName LIKE are supported: " + query.QueryString);
            }
            startTrace = match.Groups[1].Value.Equals("Start", StringComparison.OrdinalIgnoreCase);
            // Only % and _ are translated, so WQL's bracketed character sets are matched as
            // literal characters here.
            string like = Regex.Escape(match.Groups[2].Value).Replace("%", ".*").Replace("_", ".");
            namePattern = new Regex("^" + like + "$", RegexOptions.IgnoreCase);
        }

        public void Start()
        {
            running = Processes();
            timer = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void Poll(object state)
        {
            Dictionary<int, string> now = Processes();
            Dictionary<int, string> before = running;
            running = now;
            Dictionary<int, string> changed = startTrace ? now : before;
            Dictionary<int, string> other = startTrace ? before : now;
            foreach (KeyValuePair<int, string> process in changed)
            {
                if (!other.ContainsKey(process.Key) && namePattern.IsMatch(process.Value))
                {
                    var properties = new Dictionary<string, object> { { "ProcessName", process.Value } };
                    EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(properties)));
                }
            }
        }

        // Process id to name, the name as the kernel keeps it (comm: the file started, at most 15 characters).
        private static Dictionary<int, string> Processes()
        {
            var processes = new Dictionary<int, string>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                if (int.TryParse(Path.GetFileName(dir), out int pid))
                {
                    try
                    {
                        processes[pid] = File.ReadAllText(Path.Combine(dir, "comm")).TrimEnd('\n');
                    }
                    catch (IOException)
                    {
                        // the process ended while the table was read
                    }
                }
            }
            return processes;
        }
    }
}
