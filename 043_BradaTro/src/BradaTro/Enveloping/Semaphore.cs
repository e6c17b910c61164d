using System;
using System.Threading;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Counting semaphore bounding the number of files in flight: EnterSemaphore takes a slot
	/// (blocking while none is free), LeaveSemaphore gives one back.
	/// </summary>
	internal class Semaphore
	{
		private System.Threading.Semaphore sem;
		private int count;

		/// <param name="count">Number of slots, all free at the start.</param>
		public Semaphore(int count)
		{
			sem = new System.Threading.Semaphore(count, count);
			this.count = count;
		}

		/// <summary>
		/// Takes a slot, waiting until one is free. Throws ObjectDisposedException after Close.
		/// </summary>
		public void EnterSemaphore()
		{
			sem.WaitOne();
		}

		/// <summary>
		/// Gives a slot back. Throws SemaphoreFullException when more slots are given back than
		/// were taken, ObjectDisposedException after Close.
		/// </summary>
		public void LeaveSemaphore()
		{
			sem.Release();
		}

		/// <summary>
		/// Takes every slot, waiting until all that were taken have been given back.
		/// </summary>
		public void EnterAll()
		{
			for (int i = 0; i < count; i++)
				sem.WaitOne();
		}

		public void Close()
		{
			sem.Close();
		}
	}
}
