/*
 * Event data that carries one LocalizedException, set at construction and exposed read-only, to
 * handlers of an internal-failure event.
 */
using System;
using LANDETRO.Common;

namespace BradaTro.DS
{
	[Serializable]
	public class InternalExceptionEventArgs : EventArgs
	{
		private LocalizedException exception;

		public InternalExceptionEventArgs(LocalizedException exception)
		{
			this.exception = exception;
		}

		public LocalizedException Exception
		{
			get { return exception; }
		}
	}
}
