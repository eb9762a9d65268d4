using System;
using System.Diagnostics;

namespace MelraDex.Web
{
	/// <summary>Traces how long the named operation took, from construction to Dispose.</summary>
	public class PerformanceLogger : IDisposable
	{
		private readonly string _name;
		private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

		public PerformanceLogger(string name)
		{
			_name = name;
		}

		public void Dispose()
		{
			Trace.WriteLine(_name + ": " + _stopwatch.ElapsedMilliseconds + " ms");
		}
	}
}
