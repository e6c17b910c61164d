using System;
using System.Threading;
using System.Windows.Forms;

namespace WinTools.Tests
{
	/// <summary>
	/// Runs WinForms code on its own STA thread (the tests' threads are not UI threads) and
	/// drives a form living there from the test thread.
	/// </summary>
	internal static class UiThread
	{
		private static readonly System.Collections.Concurrent.BlockingCollection<Action> queue =
			new System.Collections.Concurrent.BlockingCollection<Action>();
		private static Thread thread;
		private static readonly object sync = new object();

		/// <summary>
		/// Runs body on the one STA thread all UI tests share (Mono's WinForms marshals
		/// asynchronous completions through a control of the first UI thread, so that thread must
		/// live as long as the process). The returned job ends when body returns; exceptions of
		/// body go to error.
		/// </summary>
		public static UiJob Start(Action body, Action<Exception> error)
		{
			lock (sync)
			{
				if (thread == null)
				{
					thread = new Thread(() =>
					{
						foreach (Action a in queue.GetConsumingEnumerable())
						{
							a();
						}
					});
					thread.SetApartmentState(ApartmentState.STA);
					thread.IsBackground = true;
					thread.Start();
				}
			}
			UiJob job = new UiJob();
			queue.Add(() =>
			{
				try { body(); }
				catch (Exception ex) { error(ex); }
				finally { job.Done.Set(); }
			});
			return job;
		}

		/// <summary>
		/// Waits until the condition (evaluated on the form's thread) holds, or fails after the
		/// timeout.
		/// </summary>
		public static void WaitFor(Control control, Func<bool> condition, int timeoutMs, string what)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (DateTime.Now < end)
			{
				if (control.IsHandleCreated && (bool)control.Invoke(condition))
				{
					return;
				}
				Thread.Sleep(100);
			}
			string forms = "";
			try
			{
				foreach (Form f in Application.OpenForms)
				{
					forms += " [" + f.GetType().Name + ": " + f.Text + "]";
				}
			}
			catch (InvalidOperationException) { }
			throw new TimeoutException("Timed out waiting for " + what + "; open forms:" + forms);
		}

		public static void Do(Control control, Action action)
		{
			control.Invoke(action);
		}

		public static T Get<T>(Control control, Func<T> value)
		{
			return (T)control.Invoke(value);
		}

		/// <summary>
		/// The first open form of type T, once one is shown.
		/// </summary>
		public static T WaitForForm<T>(int timeoutMs) where T : Form
		{
			return WaitForForm<T>(timeoutMs, new System.Collections.Generic.List<Form>());
		}

		/// <summary>
		/// All forms open now, so that WaitForForm can skip them.
		/// </summary>
		public static System.Collections.Generic.List<Form> OpenForms()
		{
			System.Collections.Generic.List<Form> list = new System.Collections.Generic.List<Form>();
			for (int tries = 0; tries < 10; tries++)
			{
				try
				{
					list.Clear();
					foreach (Form f in Application.OpenForms) list.Add(f);
					return list;
				}
				catch (InvalidOperationException) { Thread.Sleep(50); }
			}
			return list;
		}

		public static T WaitForForm<T>(int timeoutMs, System.Collections.Generic.List<Form> before) where T : Form
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (DateTime.Now < end)
			{
				try
				{
					foreach (Form f in Application.OpenForms)
					{
						if (f is T && f.IsHandleCreated && f.Visible && !f.IsDisposed && !before.Contains(f))
						{
							return (T)f;
						}
					}
				}
				catch (InvalidOperationException)
				{
					// the collection changed while it was read
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("No " + typeof(T).Name + " was shown");
		}

		public static object Field(object target, string name)
		{
			return target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
		}
	}

	/// <summary>
	/// A body queued on the UI thread.
	/// </summary>
	internal class UiJob
	{
		public readonly ManualResetEvent Done = new ManualResetEvent(false);

		public bool Join(int timeoutMs)
		{
			return Done.WaitOne(timeoutMs);
		}
	}
}
