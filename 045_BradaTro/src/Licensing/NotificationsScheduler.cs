#define TRACE

using System;
using System.Collections;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32;

using BradaTro.Ada.Security;
using ML.NS;
using ML.Svc;
using BradaTro.Exceptions;
using BradaTro.CS;
using LANDETRO.Common.Win.Localization;

namespace BradaTro.Licensing
{
	/// <summary>
	/// The service which handle reminders etc about licenses.
	/// </summary>
	public class NotificationsScheduler : MarshalByRefObject, IServicePlugin, IDisposable
	{
		/// <summary>
		/// This is the trace category for every message from this service.
		/// </summary>
		private const string _cat = "LicensingNotifications";

		/// <summary>
		/// Module name for the service framework
		/// </summary>
		private const string pluginName = "Licensing Notifications";

		/// <summary>
		/// Configuration file (service configuration).
		/// </summary>
		private const string configFile = "LNSettings.xml";

		/// <summary>
		/// Threashold for 'pre expiry warning'.
		/// </summary>
		private const int evalNotificationDays = 5;

		private IServiceHost hsParent;

		private string configDir = null;

		private Thread workingProcess = null;
		private ManualResetEvent stopEvent = null;
		private TimeSpan schedule;
		private bool disposed = true;

		//reminders
		bool reminderwareOn = true;
		string productCode = "MAR";
		int platformBase = 32;
		string urlBase;
		string installId;


		//request cache in the main thread
		RCInformation licInfo;
		BradaTro.CS.CSLocalCache csl;

		public bool safeMode = false;

		/// <summary>
		/// Used when this is started as an application.
		/// WARNING! See Instalation info when using Interop!
		/// </summary>
		/// <param name="args"></param>
		[MTAThread()]
		static void Main(string[] args)
		{
			NotificationsScheduler m = new NotificationsScheduler();
			// A null host selects standalone mode, where the config directory comes from the
			// SettingsDir app setting or from the base directory.
			m.Init(null);
			m.Start();
			Console.WriteLine("The host application is currently runnning. Press Enter to exit.");
			// Just loop until Enter is pressed
			Console.ReadLine();
			m.Stop();
		}

		#region Init/Start/Stop

		/// <summary>
		/// Just make sure the component knows how to create itself.
		/// </summary>
		public NotificationsScheduler()
		{
		}

		/// <summary>
		/// Read config and remoting, setup all stopable.
		/// </summary>
		/// <param name="host"></param>
		/// <returns>false - boot-strap failed, critical, reply with ERROR to NT Service Controller</returns>
		public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Init", _cat);
			hsParent = host;
			if (host != null)
			{
				configDir = host.GetConfigDir();
			}
			else
			{
				//standalone version
				string value = ConfigurationManager.AppSettings["SettingsDir"];
				if (value != null)
				{
					configDir = value;
				}
				else
				{
					configDir = AppDomain.CurrentDomain.BaseDirectory;
				}
			}

			//configure remoting (MBR)
			try
			{
				//remoting
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);
			}
			catch (RemotingException e)
			{
				Trace.WriteLine("Error - Cannot configure remoting: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new LicNotifyException(LicNotifyError.InitFailed, e));
				return false;
			}

			//load settings from XML
			try
			{
				string xmlConfig = Path.Combine(configDir, configFile);
				Trace.WriteLine("Start. Loading settings from: " + xmlConfig, _cat);
				LicNotifySettings settings = new LicNotifySettings();
				settings.ReadXml(xmlConfig, XmlReadMode.IgnoreSchema);

				// Only the first settings row is used. An empty table throws here, and the general
				// catch turns that into a failed Init.
				LicNotifySettings.SettingsRow row = (LicNotifySettings.SettingsRow)settings.Settings.Rows[0];
				// Interval is given in minutes.
				schedule = TimeSpan.FromMinutes(row.Interval);
				
				// productCode must be set before the registry block, because every registry path
				// and the URL's pid and vid are built from it.
				productCode = string.Format("MAR{0}", row.AppLevel);
			}
			catch (IOException e)
			{
				Trace.WriteLine("Error - Cannot read settings. IO: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new LicNotifyException(LicNotifyError.InitFailed, e));
				return false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error - Cannot read settings. Format: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new LicNotifyException(LicNotifyError.InitFailed, e));
				return false;
			}

			//read reminder stuff
			RegistryKey registryKey = null;
			try
			{
				// The native path is tried first, then the Wow6432Node path used by 32-bit
				// installs on 64-bit Windows.
				registryKey = Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\LANDETRO\\{0}\\Config", productCode));
				if (registryKey == null)
				{
					registryKey = Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\Wow6432Node\\LANDETRO\\{0}\\Config", productCode));
				}
				// The defaults are assigned before any value is read. A failure part-way through
				// keeps the defaults for everything not yet read.
				reminderwareOn = true;
				platformBase = 32;
				installId = Guid.Empty.ToString();
				urlBase = "https://www.vendor.example/link/entry.aspx";
				if (registryKey != null)
				{
					// The cast throws if the value is not a DWORD. The catch below then skips the
					// remaining keys, but Init still succeeds.
					reminderwareOn = ((int) registryKey.GetValue(@"StatusNotification", 1) == 1);
					Trace.WriteLine( string.Format("Reminder ware: {0}", reminderwareOn ), _cat);
					platformBase = (int) registryKey.GetValue(@"PFBase", platformBase);
					Trace.WriteLine( string.Format("platform: {0}", platformBase), _cat);
				}
				else
				{
					Trace.WriteLine( "Forcing reminder on", _cat);
				}

				registryKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\LANDETRO\{0}\ECOM", productCode));
				if (registryKey == null)
				{
					registryKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\Wow6432Node\LANDETRO\{0}\ECOM", productCode));
				}
				if (registryKey != null)
				{
					urlBase = (string) registryKey.GetValue("URL", urlBase);
					Trace.WriteLine( string.Format("base url: {0}", urlBase), _cat);
				}
				else
				{
					Trace.WriteLine("Using default URL", _cat);
				}

				registryKey = Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\LANDETRO\\{0}", productCode));
				if (registryKey == null)
				{
					registryKey = Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\Wow6432Node\\LANDETRO\\{0}", productCode));
				}
				if (registryKey != null)
				{
					installId = (string) registryKey.GetValue("ID", installId);
					Trace.WriteLine( string.Format("ID: {0}", installId), _cat);
				}
				else
				{
					Trace.WriteLine("warning: no ID found.", _cat);
				}
			}
			catch (Exception exception)
			{
				// Registry problems are only traced, so the service runs on the defaults.
				Trace.WriteLine("error: Failed to read - " + exception.Message, _cat);
			}
			finally
			{
				if (registryKey != null)
				{
					registryKey.Close();
				}
			}
			return true;
		}

		/// <summary>
		/// Start working thread.
		/// </summary>
		/// <returns>true - success</returns>
		public bool Start()
		{
			Trace.WriteLine("Start", _cat);
			Trace.WriteLine("Loading configuration", _cat);

			//preload licensing
			try
			{
				if (csl == null)
				{
					csl = new CSLocalCache("LicNotifications");
				}
				// Stop detaches with a new delegate for the same method, which removes this
				// subscription because delegates compare by target and method.
				csl.SettingsChanged += new SettingsChangedEventHandler(csl_SettingsChanged);

				licInfo = RCInformation.CreateInstance();
			}
			catch (BradaTro.Exceptions.ConfigurationException e)
			{
				Trace.WriteLine("Error-Init. Cannot load configuration: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), e);

				//cause framework to fail - cannot used degraded mode
				return false;
			}
			// This is set only after a successful Start, so Dispose does nothing for an instance
			// that never started.
			disposed = false;

			//time to start MR thread
			Trace.WriteLine("Starting worker thread, interval=" + schedule.TotalSeconds +
				" seconds", _cat);
			// stopEvent exists only after Start reaches this point. Stop does nothing before that.
			stopEvent = new ManualResetEvent(false);
			workingProcess = new Thread(new ThreadStart(this.Processing));
			workingProcess.Start();
			return true;
		}

		/// <summary>
		/// Stop working thread and others.
		/// </summary>
		public void Stop()
		{
			Trace.WriteLine("Stop", _cat);
			if (stopEvent != null)
			{
				// set event
				stopEvent.Set();

				//there might be more than 1 Stop requests from different destructors/framework/etc
				try
				{
					if (csl != null)
					{
						csl.SettingsChanged -= new BradaTro.CS.SettingsChangedEventHandler(csl_SettingsChanged);
					}
				}
				catch
				{
					Trace.WriteLine("Warning: Event detach failed", _cat);
				}

				// wait for thread stop for 3 seconds
				if (workingProcess != null)
				{
					// The thread gets 3 seconds to see stopEvent. A thread still sending mail
					// after that is aborted.
					if (workingProcess.Join((TimeSpan.FromSeconds(3))))
						Trace.WriteLine("Thread stoped", _cat);
					else
					{
						Trace.WriteLine("Terminating thread", _cat);
						// poll, but get it over with
						workingProcess.Abort();
					}
				}

				// stopEvent is left set. A repeated Stop sets it again and skips the join because
				// there is no thread.
				workingProcess = null;
				Trace.WriteLine("Full stop", _cat);
			}
		}

		#endregion Init/Start/Stop

		/// <summary>
		/// Name of the plugin. Used by log and other services.
		/// </summary>
		/// <returns>plugin/service name/region</returns>
		public string GetPluginName()
		{
			return pluginName;
		}



		/// <summary>
		/// Gets the licensing structure using the CSLocalCache class.
		/// </summary>
		/// <returns>Licensing structure</returns>
		private CSLicensing GetLicensing()
		{
			if (csl == null)
			{
				csl = new CSLocalCache("LicNotifications");
			}

			using (AdaCallContext cctx = AdaCallContext.Enter(false))
			{
				try
				{
					CSLicensing licensing = csl.Licensing;
					// safeMode is shared by GetLicensing, SetLicensing and GetEmailAddress, and
					// each call overwrites it. Processing reads it directly after GetLicensing,
					// before any other call can change it.
					safeMode = false;
					return licensing;
				}
				catch (BradaTro.Exceptions.ConfigurationException e)
				{
					Trace.WriteLine("Error: CS failed - " + e.Message, _cat);
					Trace.WriteLine("Warning: using safe configuration", _cat);
					safeMode = true;
					// The fallback data is still returned so callers get a value, but safeMode
					// tells Processing to skip the cycle.
					return csl.GetSafeLicensing();
				}
			}
		}


		/// <summary>
		/// Set licensing data.
		/// </summary>
		/// <param name="csLicensing"></param>
		/// <returns>true if success</returns>
		private bool SetLicensing(BradaTro.CS.CSLicensing csLicensing)
		{
			if (csl == null)
			{
				csl = new CSLocalCache("LicNotifications");
			}

			using (AdaCallContext cctx = AdaCallContext.Enter(false))
			{
				try
				{
					csl.Licensing = csLicensing;
					safeMode = false;
					return true;
				}
				catch (BradaTro.Exceptions.ConfigurationException e)
				{
					Trace.WriteLine("Error: CS save failed, no data written - " + e.Message, _cat);
					safeMode = true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the email address where we have to send the notification.
		/// </summary>
		/// <returns>Email address</returns>
		private string GetEmailAddress()
		{
			if (csl == null)
			{
				csl = new CSLocalCache("LicNotifications");
			}

			using (AdaCallContext cctx = AdaCallContext.Enter(false))
			{
				try
				{
					string emailAddress = csl.Other.AdminEmail;
					safeMode = false;
					return emailAddress;
				}
				catch (BradaTro.Exceptions.ConfigurationException e)
				{
					Trace.WriteLine("Error: CS failed - " + e.Message, _cat);
					Trace.WriteLine("Warning: using safe configuration", _cat);
					safeMode = true;
					return csl.GetSafeOther().AdminEmail;
				}
			}
		}

		/// <summary>
		/// Main work loop. Executes checks and sends notifications where necessary.
		/// </summary>
		private void Processing()
		{
			int timeout = 0;
			// The value is in seconds and is 0 when absent or empty.
			string waitTime = ConfigurationManager.AppSettings["LicNotifyTimeout"];
			if (!string.IsNullOrEmpty(waitTime))
			{
				timeout = Convert.ToInt32(waitTime);
			}
			Trace.WriteLine("Worker thread started. Wait " + timeout + " seconds ", _cat);
			if (stopEvent != null)
			{
				//initial wait, to avoid problems with the server/db restart etc.
				if (!stopEvent.WaitOne((TimeSpan.FromSeconds(timeout)), false))
				{
					// The first check runs only after the initial timeout plus one full schedule
					// interval. Setting stopEvent ends either wait, and with it the thread.
					while (!stopEvent.WaitOne(schedule, false))
					{
						Trace.WriteLine("Processing. Start", _cat);
						try
						{
							CSLicensing info = GetLicensing();
							// GetLicensing sets safeMode when it fell back to the safe licensing.
							// The cycle then ends without mail, and the next check waits a full
							// interval.
							if (safeMode)
							{
								Trace.WriteLine("Warning: safe mode. Do nothing", _cat);
								continue;
							}

							Trace.WriteLine("Key: " + info.Key, _cat);

							// The block runs when reminders are off or when either sent marker is
							// more than a day old. Inside it, ok means a warning may be sent and
							// expired means an expiry mail may be sent.
							if ( (!reminderwareOn) ||
								 (DateTime.Compare(info.EvalSent, DateTime.Now.AddDays(-1)) < 0) ||
								 (DateTime.Compare(info.EvalExpiredSent, DateTime.Now.AddDays(-1)) < 0))
							{
								// hmm, now reset email sent flags if there is no license exceeded.
								bool ok = true;
								bool expired = true;
								if (!reminderwareOn)
								{
									//if reminderware was off, reset any 'sent' flags - new notifications will be sent
									ok =  (info.EvalSent == new DateTime(0));
									expired = (info.EvalExpiredSent == new DateTime(0));
									Trace.WriteLine("Previous status - warnings sent:" + !ok + ", expired sent:" + !expired, _cat);
								}
								else
								{
									Trace.WriteLine("Reminder check", _cat);
									// With reminders on, a mail is allowed once its marker is more
									// than one day old. That gives at most one mail of each kind
									// per day. A cleared marker always counts as old.
									ok = DateTime.Compare(info.EvalSent, DateTime.Now.AddDays(-1)) < 0;
									expired = DateTime.Compare(info.EvalExpiredSent, DateTime.Now.AddDays(-1)) < 0;
								}

								bool updateSettings = false;

								int evalDays = 0;
								bool evalExpired = licInfo.EvalExpiredNotification(out evalDays);
								if (evalExpired)
								{
									//expiry warnings
									if (evalDays > 0)
									{
										// A positive evalDays means days are still left, so the
										// expiry mail is held back. The expiry mail goes out only
										// at zero or fewer days.
										expired = false;
									}

									// The warning window is 1 to 5 days left. For example, 7 days
									// left sends nothing and 3 days left sends a warning.
									if (evalDays > evalNotificationDays)
									{
										ok = false;
									}

									//send
									if (expired)
									{
										// The expiry mail wins over the warning. The mail is sent
										// before the markers are stamped, so a failed send throws
										// past the stamping and the next cycle tries again.
										// EvalSent is stamped too, so no warning follows the next
										// day.
										SendExpiredMessage(GetEmailType(info.Key));
										info.EvalExpiredSent = DateTime.Now;
										info.EvalSent = DateTime.Now; // phase out, not used
										updateSettings = true;
									}
									else if (ok)
									{
										// The expiry date is now, minus LastCountedTime days, plus
										// EvaluationPeriod days. For example, 27 counted days in a
										// 30-day period gives today plus 3 days.
										DateTime expireDate = DateTime.Now.AddDays(-1 * (licInfo.LastCountedTime)).AddDays(licInfo.EvaluationPeriod);
										SendEvalMessage(evalDays, GetEmailType(info.Key), expireDate.ToShortDateString());
										info.EvalSent = DateTime.Now;
										updateSettings = true;
									}
								}
								else 
								{
									int gpDays = 0;
									bool aboveLimit = licInfo.AboveUserLimitGPNotification(out gpDays);
									if (aboveLimit)
									{
										//above UL warnings
										if (gpDays > 0)
										{
											expired = false;
										}
										//send
										if (expired)
										{
											Trace.WriteLine("Send expired - above user limit", _cat);
											SendExpiredMessage(GetEmailType(info.Key));
											info.EvalExpiredSent = DateTime.Now;
											info.EvalSent = DateTime.Now; // phase out, not used
											updateSettings = true;
										}
										else if (ok)
										{
											Trace.WriteLine("Send warning - above user limit", _cat);
											SendAboveULMessage(gpDays, GetEmailType(info.Key));
											info.EvalSent = DateTime.Now;
											updateSettings = true;
										}
									} 
									else if (!expired || !ok) 
									{
										Trace.WriteLine("Processing. Reset settings", _cat);

										info.EvalSent = new DateTime(0);
										info.EvalExpiredSent = new DateTime(0);
										updateSettings = true;
									} 
								}

								if (updateSettings)
								{
									Trace.WriteLine("Settings should be updated", _cat);
									SetLicensing(info);
								}
							}
							Trace.WriteLine("Processing. Finished", _cat);
						}
						catch (LANDETRO.Common.LocalizedException e)
						{
							Trace.WriteLine("Error: " + e.Message, _cat);
							if (hsParent != null)
								hsParent.LogException(this, e);
						}
						catch (Exception e)
						{
							Trace.WriteLine("Error: Processing: " + e.Message, _cat);
							if (hsParent != null)
								hsParent.LogException(this, e);
						}
					}
				}
				Trace.WriteLine("Shutting down worker thread", _cat);
			}
		}

		enum EmailFlags
		{
			None,
			NotForResale,
			ForResale,
			NotForResaleEvaluation,
			ForResaleEvaluation
		}

		/// <summary>
		/// With reminders off, the result is always None, which selects the plain templates without
		/// purchase or extension links.
		/// </summary>
		private EmailFlags GetEmailType(string key)
		{
			EmailFlags flag = EmailFlags.None;

			if (reminderwareOn)
			{
				// The key "evaluation" is matched ignoring case. It selects the evaluation
				// templates that carry both the buy and the extend link.
				if (string.Compare(key, "evaluation", StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					//eval is special
					flag = EmailFlags.ForResaleEvaluation;
				}
				else
				{
					//real key
					flag = licInfo.IsNFR ? EmailFlags.NotForResale : EmailFlags.ForResale;
				}
			}
			return flag;
		}

		/// <summary>
		/// Used to update the licensing information when other modules have changed the configuration.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void csl_SettingsChanged(object sender, BradaTro.CS.SettingsEventArgs e)
		{
			if (e.SectionChanged == BradaTro.CS.CSType.Licensing)
			{
				// This only traces the new key. Processing reads the licensing again at the start
				// of every cycle.
				Trace.WriteLine("SettingsChanged. License key: " + GetLicensing().Key, _cat);
			}
		}

		string GetUrl(bool buyNow)
		{
			// For example, productCode "MAR7", language "en" and platformBase 32 give
			// ...?page=shop&iid=<id>&pid=MAR&lid=en&vid=7&key=<key>&pfb=32. The extend link uses
			// page=exteval and appends &src=1.
			const string buyNowUrl = @"{0}?page={1}&iid={2}&pid={3}&lid={4}&vid={5}&key={6}&pfb={7}{8}";
			string customerUrl = string.Format(buyNowUrl, urlBase, 
				buyNow ? @"shop" : @"exteval",
				installId, productCode.Substring(0,3),
				System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, 
				productCode.Substring(3, productCode.Length-3), 
				GetLicensing().Key,
				platformBase,
				buyNow ? string.Empty : @"&src=1");

			Trace.WriteLine(string.Format(@"Calling [{0}]", customerUrl), _cat);
			return customerUrl;
		}

		/// <summary>
		/// Sends a message when entering the 'warning' period.
		/// </summary>
		/// <param name="days">Days left</param>
		/// <param name="flag">Type of message to be sent.</param>
		private void SendEvalMessage(int days, EmailFlags flag, string expiryDate)
		{
			Trace.WriteLine(string.Format(@"SendEvalMessage: days left:{0}, type:{1}", days, flag), _cat);
			string recipientAddress = GetEmailAddress();
			string templateFamily;
			// Every message uses the same localized template base and differs only by the suffix
			// below. The hashtable keys must match the placeholders in those templates.
			string tempalteResource = LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName(@"MAR6");
			Hashtable hashtable = new Hashtable();
			hashtable["[DAYS]"] = days.ToString();
			switch (flag)
			{
				case EmailFlags.ForResale:
					templateFamily = string.Format(@"{0}/evalNonNFR", tempalteResource);
					hashtable["[BUYURL]"] = GetUrl(true);
					hashtable["[EXPDAY]"] = expiryDate;
					break;
				case EmailFlags.NotForResale:
					templateFamily = string.Format(@"{0}/evalNFR", tempalteResource);
					hashtable["[EXPDAY]"] = expiryDate;
					break;
				case EmailFlags.ForResaleEvaluation:
					templateFamily = string.Format(@"{0}/evalNonNFREval", tempalteResource);
					hashtable["[BUYURL]"] = GetUrl(true);
					hashtable["[EXTENDURL]"] = GetUrl(false);
					hashtable["[EXPDAY]"] = expiryDate;
					break;
				case EmailFlags.NotForResaleEvaluation:
					templateFamily = string.Format(@"{0}/evalNFR", tempalteResource);
					break;
				default:
					templateFamily = string.Format(@"{0}/eval", tempalteResource);
					break;
			}

			Trace.WriteLine("Creating NS", _cat);
			try
			{
				using (NotificationObject notification = new NotificationObject(templateFamily))
				{
					MessageEnvelope sendTo = new MessageEnvelope();
					// The administrator address is used as both sender and recipient.
					sendTo.Sender = recipientAddress;
					sendTo.AddRecipient(recipientAddress);

					Trace.WriteLine("Resolving template", _cat);
					notification.ResolveTemplates(hashtable);

					Trace.WriteLine("Sending", _cat);
					notification.Submit(sendTo);
				}
			}
			catch (Exception e)
			{
				// The exception is rethrown so that Processing logs it and the sent marker is not
				// stamped.
				Trace.WriteLine("Error: NS - " + e.Message, _cat);
				throw;
			}
		}

		/// <summary>
		/// Sends a message when exceeded number of seats.
		/// </summary>
		/// <param name="days">GP days left, or 0.</param>
		/// <param name="flag">Type of message to be sent.</param>
		private void SendAboveULMessage(int days, EmailFlags flag)
		{
			Trace.WriteLine(string.Format(@"SendAboveULMessage, GP days left:{0}", days), _cat);
			string recipientAddress = GetEmailAddress();
			string templateFamily;
			string tempalteResource = LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName(@"MAR6");
			Hashtable hashtable = new Hashtable();
			hashtable["[DAYS]"] = days.ToString();
			switch (flag)
			{
				case EmailFlags.ForResale:
					templateFamily = string.Format(@"{0}/abovelimitNonNFR", tempalteResource);
					hashtable["[BUYURL]"] = GetUrl(true);
					break;
				case EmailFlags.NotForResale:
					templateFamily = string.Format(@"{0}/abovelimitNFR", tempalteResource);
					break;
				case EmailFlags.ForResaleEvaluation:
					templateFamily = string.Format(@"{0}/abovelimitNonNFREval", tempalteResource);
					hashtable["[BUYURL]"] = GetUrl(true);
					hashtable["[EXTENDURL]"] = GetUrl(false);
					break;
				case EmailFlags.NotForResaleEvaluation:
					templateFamily = string.Format(@"{0}/abovelimitNFR", tempalteResource);
					break;
				default:
					templateFamily = string.Format(@"{0}/abovelimit", tempalteResource);
					break;
			}

			Trace.WriteLine("Creating NS", _cat);
			try
			{
				using (NotificationObject notification = new NotificationObject(templateFamily))
				{
					MessageEnvelope sendTo = new MessageEnvelope();
					sendTo.Sender = recipientAddress;
					sendTo.AddRecipient(recipientAddress);

					Trace.WriteLine("Resolving template", _cat);
					notification.ResolveTemplates(hashtable);

					Trace.WriteLine("Sending", _cat);
					notification.Submit(sendTo);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: NS - " + e.Message, _cat);
				throw;
			}
		}

		/// <summary>
		/// Sends a message when license expires.
		/// </summary>
		private void SendExpiredMessage(EmailFlags flag)
		{
			Trace.WriteLine("SendExpiredMessage", _cat);
			string recipientAddress = GetEmailAddress();
			string templateFamily;
			string tempalteResource = LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName(@"MAR6");
			Hashtable hashtable = new Hashtable();

			switch (flag)
			{
				case EmailFlags.ForResale:
					templateFamily = string.Format(@"{0}/expiredNonNFR", tempalteResource);
					hashtable["[BUYURL]"] = GetUrl(true);
					break;
				case EmailFlags.NotForResale:
					templateFamily = string.Format(@"{0}/expiredNFR", tempalteResource);
					break;
				case EmailFlags.ForResaleEvaluation:
					templateFamily = string.Format(@"{0}/expiredNonNFREval", tempalteResource);
					hashtable["[BUYURL]"] = GetUrl(true);
					hashtable["[EXTENDURL]"] = GetUrl(false);
					break;
				case EmailFlags.NotForResaleEvaluation:
					templateFamily = string.Format(@"{0}/expiredNFR", tempalteResource);
					break;
				default:
					templateFamily = templateFamily = string.Format(@"{0}/expired", tempalteResource);
					break;
			}

			Trace.WriteLine("Creating NS", _cat);
			try
			{
				using (NotificationObject notification = new NotificationObject(templateFamily))
				{
					MessageEnvelope sendTo = new MessageEnvelope();
					sendTo.Sender = recipientAddress;
					sendTo.AddRecipient(recipientAddress);
					Trace.WriteLine("Resolving template", _cat);
					notification.ResolveTemplates(hashtable);
					Trace.WriteLine("Sending", _cat);

					notification.Submit(sendTo);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: NS - " + e.Message, _cat);
				throw;
			}
		}


		/// <summary>
		/// Implement IDisposable.
		/// Do not make this method virtual.
		/// A derived class should not be able to override this method.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
			// Take yourself off the Finalization queue to prevent finalization
		}

		/// <summary>
		/// Dispose(bool disposing) executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the
		/// runtime from inside the finalizer and you should not reference
		/// other objects. Only unmanaged resources can be disposed.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if (disposing)
				{
					// Dispose managed resources.
					if (workingProcess != null) Stop();
					// The event is closed only after Stop has signalled it and waited for the
					// thread.
					if (stopEvent != null) stopEvent.Close();
				}

				// Note disposing has been done.
				disposed = true;
			}
		}

		/// <summary>
		/// Dispose(false) releases nothing and only marks the object disposed.
		/// </summary>
		~NotificationsScheduler()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}


		/// <summary>
		/// Returning null gives the remoting lease no expiry, so remote clients keep the object for
		/// the life of the process.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Infrastructure = true)]
		public override Object InitializeLifetimeService()
		{
			// Never expires
			return null;
		}

	}
}
