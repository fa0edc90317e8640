using System.Diagnostics;
using Garrora.Data;

namespace Garrora
{
    /// <summary>
    /// Times a piece of work from its making to Stop, and writes the time taken to the debug log.
    /// </summary>
    public class DebugTimer
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public DebugTimer(string name)
        {
            _name = name;
        }

        public long ElapsedMilliseconds { get { return _watch.ElapsedMilliseconds; } }

        public void Stop()
        {
            _watch.Stop();
            TDebug.Write(Core.eDebugType.Information, string.Format("{0} took {1} ms", _name, _watch.ElapsedMilliseconds));
        }
    }
}
