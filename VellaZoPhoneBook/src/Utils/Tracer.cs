using System;
using System.Diagnostics;

namespace VellaZo.PhoneBook.Utils
{
    /// <summary>
    /// Writes the steps of a piece of work to the debug log with the time since it started.
    /// </summary>
    public class Tracer : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public Tracer(string name)
        {
            _name = name;
        }

        public void RecordStep(string format, params object[] args)
        {
            Debug.WriteLine("{0} +{1}ms: {2}", _name, _watch.ElapsedMilliseconds, string.Format(format, args));
        }

        public void Dispose()
        {
            RecordStep("finished");
        }
    }
}
