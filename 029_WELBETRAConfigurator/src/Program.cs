/*
 * Starts a Windows Forms configuration tool and allows only one instance to run. A named mutex
 * marks the first instance, and a later launch brings another process with the same name to the
 * front and then exits. The first instance loads remoting settings from the application
 * configuration file and probes the configuration object. It then reads dash- or slash-prefixed
 * options into a key/value map. Help options print usage to the console and stop, while a lang
 * option picks the culture name handed to the main form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using LANDETRO.Common.Win.Localization;
using WELBETRA.Configurator.Properties;
using WELBETRA.Configuration;
using MessageBox = LANDETRO.Common.Win.Localization.MessageBox;

namespace WELBETRA.Configurator
{
	/// <summary>
	/// The MailArchiva configurator.
	/// </summary>
	internal static class Program
	{		
		/// <summary>
		/// The WS_SHOWNORMAL value.
		/// </summary>
		private const int WS_SHOWNORMAL = 1;

		/// <summary>
		/// Sets the foreground window.
		/// </summary>
		/// <param name="hWnd">The h WND.</param>
		/// <returns></returns>
		[DllImport("User32.dll", EntryPoint = "SetForegroundWindow", SetLastError = false)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Shows the window asynchronously.
		/// </summary>
		/// <param name="hWnd">The h WND.</param>
		/// <param name="cmdShow">The CMD show.</param>
		/// <returns></returns>
		[DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			bool createdNew;
			// Singleton check using a mutex
			Mutex mutex = new Mutex(true, "WELBETRA4_CONFIGURATOR_SINGLETONCHECK", out createdNew);
			// createdNew is false when another process already owns the named mutex, so this
			// launch only tries to hand focus over.
			if (!createdNew)
			{
				Process current = Process.GetCurrentProcess();
				Process[] processes = Process.GetProcessesByName(current.ProcessName);

				// Loops through all the processes to see if another process has the same name and the same path.
				foreach (Process process in processes)
				{
					if ((process.Id != current.Id) && (Path.GetFileName(Assembly.GetExecutingAssembly().Location) == Path.GetFileName(current.MainModule.FileName)))
					{
						// SHOWNORMAL (1) restores a minimized window, so it becomes visible before
						// it is brought to the foreground.
						ShowWindowAsync(process.MainWindowHandle, WS_SHOWNORMAL);
						SetForegroundWindow(process.MainWindowHandle);
						return;
					}
				}
				// If no other matching process is found, this launch still exits without showing a
				// window.
				return; // <--Shutdown process
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// The second argument asks remoting to enforce security on the channels it configures
			// from the file.
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);

			// A little bit of a sanity check.
			Config config = Config.CreateInstance();

			try
			{
				// A RemotingException or SocketException thrown from here on is caught below and
				// reported as the service not running.
				config.Test();
				string currCultureName = String.Empty;
				if (args != null && args.Length > 0)
				{
					Dictionary<string, string> clAttrs = new Dictionary<string, string>();
					string lastValue = String.Empty;
					bool inParseError = false;

					for (int p = 0; p < args.Length; ++p)
					{
						if (args[p].StartsWith("/") || args[p].StartsWith("-"))
						{
							// Leading slashes and dashes are stripped and the key is lowercased.
							// For example, "-Lang de" yields key "lang" with value "de", and the
							// value argument is consumed by p++.
							string key = args[p].TrimStart("/-".ToCharArray()).ToLower();
							if ((p + 1) < args.Length)
							{
								if (args[p + 1].StartsWith("/") || args[p + 1].StartsWith("-"))
								{
									lastValue = String.Empty;
								}
								else
								{
									lastValue = args[p + 1];
									p++;
								}
							}
							// A repeated option makes Add throw ArgumentException, which neither
							// catch below handles.
							clAttrs.Add(key, lastValue);
						}
						else
						{
							// A bare argument that is not consumed as a switch's value stops
							// parsing, and usage is printed.
							inParseError = true;
							break;
						}
					}

					if (inParseError || clAttrs.ContainsKey("h") || clAttrs.ContainsKey("help") || clAttrs.ContainsKey("?"))
					{
						Console.Out.WriteLine(Resources.CommandHelpLine1);
						Console.Out.WriteLine("\n{0}", Resources.CommandHelpLine2);
						Console.Out.WriteLine("\n{0}", Resources.CommandHelpLine3);
						Console.Out.WriteLine(Resources.CommandHelpLine4);
						Console.Out.WriteLine("\t{0}", Resources.CommandHelpLine5);
						Console.Out.WriteLine("\t{0}", Resources.CommandHelpLine6);
						return;
					}					
					else if (clAttrs.ContainsKey("lang"))
					{
						currCultureName = clAttrs["lang"];
						// Names starting with "en" skip the support check, and other names must be
						// accepted by the localization provider.
						if (!currCultureName.ToLowerInvariant().StartsWith("en"))
						{
							CultureInfo culture = LocalizationProvider.IsSupportedCultureName(currCultureName, ".");
							if (culture == null)
							{
								MessageBox.Show(null, string.Format(Resources.ErrorCultureNotSupported, currCultureName), Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								// An unsupported culture is reported and then cleared, so the form
								// opens with an empty culture name.
								currCultureName = String.Empty;
							}
						}
					}
				}

				// Run blocks until the main form closes.
				Application.Run(new FrmMain(currCultureName));
			}
			catch (RemotingException)
			{
				MessageBox.Show(null, Resources.ErrorServiceNotStarted, Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (SocketException)
			{
				MessageBox.Show(null, Resources.ErrorServiceNotStarted, Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			// The mutex is released after the form closes or after a handled connection error.
			mutex.ReleaseMutex();
		}
	}
}
