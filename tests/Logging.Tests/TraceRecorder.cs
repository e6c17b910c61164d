using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Logging.Tests
{
	/// <summary>
	/// Records the trace lines of one category while a test runs.
	/// </summary>
	public class TraceRecorder : TraceListener
	{
		private readonly string category;
		private readonly List<string> lines = new List<string>();

		public TraceRecorder(string category)
		{
			this.category = category;
			Trace.Listeners.Add(this);
		}

		public override void Write(string message)
		{
		}

		public override void WriteLine(string message)
		{
		}

		public override void WriteLine(string message, string category)
		{
			if (category == this.category)
				lock (lines)
					lines.Add(message);
		}

		public bool Saw(string text)
		{
			lock (lines)
				return lines.Any(l => l.Contains(text));
		}

		protected override void Dispose(bool disposing)
		{
			Trace.Listeners.Remove(this);
			base.Dispose(disposing);
		}
	}
}
