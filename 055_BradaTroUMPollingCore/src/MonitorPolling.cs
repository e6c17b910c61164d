using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using BradaTro.CS;
using System.Reflection;

namespace BradaTro.UMPolling.Core
{
	/// <summary>
	/// Summary description for MonitorPolling.
	/// </summary>
	internal class MonitorPolling
	{
		volatile bool _terminate;
		const string exename1 = "BradaTro.UMPolling.ExPolling.exe";
		const string exename2 = "BradaTro.UMPolling.EWSPolling.exe";
		const string _cat="UMPoll";
		private Mutex signalMutex;
		
		ConfigContainer configContainer;

		public MonitorPolling(ConfigContainer configContainer)
		{
			_terminate=false;

			this.configContainer = configContainer;
            
            string ToDisabledCheckArchiceLoc=ConfigurationManager.AppSettings["UMPollingDisabledArchiveLoc"];
            if(ToDisabledCheckArchiceLoc!=null)
            {
                if (ToDisabledCheckArchiceLoc.Equals("false",StringComparison.InvariantCultureIgnoreCase))
                    disabledArchiveLocationCheck = false;
            }
		}

        bool disabledArchiveLocationCheck=true;

		public bool Terminate
		{
			set{_terminate=value;}
		}

		ManualResetEvent stopEvent=new ManualResetEvent(false);
		public void StartPolling()
		{		
			int counter=0; // indicate no. of attempts started
			while(!_terminate)
			{
				IntPtr admTokenhandle = IntPtr.Zero;
				try
				{
					#region init

					int loginType=1;
					WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
					if (!principal.IsInRole(@"System"))
						loginType=2;

					CSUMPolling umcfg=configContainer.ConfigUM;

                    if (configContainer.ConfigDS != null && disabledArchiveLocationCheck)
                    {
                        if (configContainer.ConfigDS.Locations == null || configContainer.ConfigDS.Locations.Length <= 0)
                        {
                            Thread.Sleep(180000);
                            continue;
                        }


                        bool isAllFalse = true;
                        foreach (Location loc in configContainer.ConfigDS.Locations)
                            if (loc.Active)
                            {
                                isAllFalse = false;
                                break;
                            }


                        if (isAllFalse)
                        {
                            debug("All Archive Locations are Disabled");
                            Thread.Sleep(180000);
                            continue;
                        }
                    }

					string exepath;
					if (umcfg.ConnectionType == BradaTro.CS.ConnectionType.EWS)
					{
						exepath= exename2;
						loginType=0;
					}
					else exepath = exename1;

					string userName=null;
					string password=null;
					string domain=null;

					try
					{
                        // to support both the ADDomain/DomainUser or DomainUser@ADDomain format
						userName=umcfg.Username.Substring(umcfg.Username.IndexOf('\\') + 1);
						password=umcfg.Password;
						domain=umcfg.Username.Substring(0, umcfg.Username.IndexOf('\\'));
					}
					catch
					{
						userName=umcfg.Username;
						password=umcfg.Password;
						domain=Environment.UserDomainName;
					}
					#endregion

					#region Login

					if (loginType== 1)
					{
						int logonToken;
						if (!ProcessUtility.LogonUser(
							userName
							,domain
							,password
							,2,	/* LOGON32_LOGON_INTERACTIVE */
							0,	/* LOGON32_PROVIDER_DEFAULT */
							out logonToken))
						{
							error(string.Format("Failed to Login - Check Profile/Credentials {0}\\{1}",domain,userName));
							Thread.Sleep(180000);
							continue;
						}
						admTokenhandle=new IntPtr(logonToken);
					}
					#endregion

					Guid guid=Guid.NewGuid();
					string mutexName=guid.ToString();
					string dir=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

					bool created=false;
					string accname=String.Format(@"{0}\{1}",domain,userName);
					if (Environment.OSVersion.Platform == PlatformID.Unix)
						// Linux stand-in: no Windows accounts to grant the mutex to
						signalMutex=new Mutex(true,mutexName,out created);
					else
					{
					MutexSecurity security = new MutexSecurity();

					//Allow the current account get full control over the mutex object
					MutexAccessRule rule = new MutexAccessRule(accname,MutexRights.FullControl, AccessControlType.Allow);
					security.AddAccessRule(rule);
                
	
					SecurityIdentifier sid = new SecurityIdentifier("S-1-5-18");
					IdentityReference admins = sid.Translate(typeof(NTAccount));

					//Allow the LOCAL SYSTEM ACCOUNT get full control and its needed by all child process like Extractor
					MutexAccessRule gfiaccess = new MutexAccessRule(admins,MutexRights.FullControl,AccessControlType.Allow);
					security.AddAccessRule(gfiaccess);
                
					signalMutex=new Mutex(true,mutexName,out created,security);
					}
					if (!created)
						warning("MUTEX WAS NOT CREATED NEW");
					try
					{
						/* 
						 * IMP::
						 * After creating the Child process here[ I will epxplain the logic below], 
						 * I need to close the Mutex immediately; because I need to gurantee that only 
						 * one signaller+waiter pair runs within a workstation.
						 * 
						 * Q1) When I say signaller and waiter i mean the Un-Manage and ExPolling process.
						 * Q2) need to close the Mutex because; imagine i am trying to upgrade UM and 
						 * ExPolling, I could not overwrite my current exes, because this thread actively 
						 * running the Polling process. So closing the Mutex gives clients the opportunity 
						 * to stop this thread(using sc stop UM-Polling).
						 *	
						 * Q3) I may have an additional process execution parameter to prevent me from 
						 * closing the mutex; but its complicated for BradaTro installer to know whether 
						 *  its Ralvozo.UniversalMailboxService or its child process that is running.
						*/

						string exePath = Path.Combine(dir,exepath);
                        string runningDir = Path.Combine(dir,"..");
						string commandLine=String.Format("\"{0}\" {1}",exePath,mutexName);

						counter++;
						debug(String.Format("Starting Polling Process{4} [{0}\\{1}]->[{2}] {3}"
							,Environment.UserDomainName,Environment.UserName
							,accname,counter,loginType));
						debug(@"App Path "+exePath);
						debug(@"Running Dir "+runningDir);

						//* Once mutex is created, wait for it.
						//This step is just an additional check, which shoud not get triggered under normal scenario
						signalMutex.WaitOne(0,false); 

						if (Environment.OSVersion.Platform == PlatformID.Unix)
							StartChildProcess(exePath,runningDir,mutexName);
						else if (loginType==0)
							CreateProcess(exePath,runningDir,commandLine,userName);
						else  if (loginType==1)
							CreateProcessAsUser(admTokenhandle,exePath,runningDir,commandLine,userName);
						else
							CreateProcessWithLogonW(userName,domain,password,exePath,runningDir,commandLine);

					}
					catch(ThreadAbortException)
					{}
					catch(Exception)
					{
						error("Failed to start process");
						throw;
					}
					finally
					{
						//closes the Mutex created by Calling Exe
						signalMutex.ReleaseMutex();
						signalMutex.ReleaseMutex();
						signalMutex.Close();
						signalMutex=null;

					}

					debug("Polling Process Died/Stopped");
				}
				catch (ThreadAbortException)
				{break;}
				catch (Exception e)
				{
					error(e.Message);
					Thread.Sleep(120000);
				}
				finally
				{
					if ( admTokenhandle != IntPtr.Zero )
						ProcessUtility.CloseHandle( admTokenhandle );
				}
			}
		}

		public void KillPollingProcess()
		{
			stopEvent.Set();
			stopEvent = new ManualResetEvent(false);

		}

		/// <summary>
		/// Linux stand-in for the Windows logon and process calls: the poller runs as a child process
		/// under the service's own account, with the mutex name as its argument. Mono keeps named
		/// mutexes inside one process, so the poller takes the end of its standard input, closed here
		/// on stop, for the release of the mutex (PollerHost.OpenSignal).
		/// </summary>
		void StartChildProcess(string exepath,string runningDir,string mutexName)
		{
			ManualResetEvent stop=stopEvent;
			ProcessStartInfo info=new ProcessStartInfo(exepath,mutexName);
			info.UseShellExecute=false;
			info.WorkingDirectory=runningDir;
			info.RedirectStandardInput=true;
			using (Process process=Process.Start(info))
			{
				debug("Waiting for "+Path.GetFileName(exepath)+" to terminate");
				while (!process.HasExited && !stop.WaitOne(1000,false))
				{
				}
				process.StandardInput.Close();
			}
		}

		void CreateProcessWithLogonW(string username, string domain, string password,string exepath,string runningDir,string commandLine)
		{
			ProcessUtility.PROCESS_INFORMATION pi = new ProcessUtility.PROCESS_INFORMATION();//out var
			try
			{
				#region Init

				ProcessUtility.STARTUPINFO si=new ProcessUtility.STARTUPINFO();   //in var

				si.cb = Marshal.SizeOf(si);
				si.lpReserved = null;
				si.lpDesktop  = string.Empty;
				si.dwFlags = ProcessUtility.STARTF_USESHOWWINDOW;
				si.wShowWindow = ProcessUtility.SW_HIDE;

				#endregion
				
				bool processCreated = ProcessUtility.CreateProcessWithLogonW(username,domain,password,1,exepath,commandLine,0,IntPtr.Zero,runningDir,ref si,out pi);
				////Incase its fails, just return, let the Caller(StartPolling) to take care of the scenario

				if (processCreated)						
				{
					debug("Waiting for BradaTro.UMPolling.ExPolling.exe to terminate" );

					IntPtr stopEventHandle=stopEvent.SafeWaitHandle.DangerousGetHandle();
					IntPtr[] handles=new IntPtr[2];
					handles[0]=pi.hProcess;
					handles[1]=stopEventHandle;

					ProcessUtility.WaitForMultipleObjects((UInt32)2, handles, false, uint.MaxValue );//holds the current thread while the Exe runs
				}
				else
				{
					//Failed to open the process, Get the Error Code
					int rtCode=Marshal.GetLastWin32Error();
					//throw a generic Exception
					throw new ApplicationException(string.Format("CreateProcessWithLogonW Error: {0}",rtCode.ToString()));

				}
			}
			finally
			{
				if (pi.hProcess!=IntPtr.Zero)
					ProcessUtility.CloseHandle(pi.hProcess);

				if (pi.hThread!=IntPtr.Zero)
					ProcessUtility.CloseHandle(pi.hThread);
			}		
		}

		void CreateProcessAsUser(IntPtr hToken, string exepath,string runningDir,string commandLine,string username)
		{
			#region Initializing param for LoadUserProfile
			
			ProcessUtility.PROFILEINFO profInfo = new ProcessUtility.PROFILEINFO();
			profInfo.dwSize=Marshal.SizeOf(profInfo);
			profInfo.lpUserName=username;
            profInfo.lpProfilePath = null;
            profInfo.lpDefaultPath = null;
            profInfo.lpServerName = null;
            profInfo.lpPolicyPath = null;
			profInfo.hProfile=IntPtr.Zero;
		
			// If you use UMPoll process only as a non admin, You may need to start the RALVOZOUniversalMailboxService; and inorder to start it
			// profile needs to be load if the admin has never logged on before
			bool loaded=ProcessUtility.LoadUserProfile(hToken,ref profInfo);
			debug("Loaded Profile "+loaded);
			#endregion

			IntPtr hDupToken = IntPtr.Zero;
			ProcessUtility.PROCESS_INFORMATION pi = new ProcessUtility.PROCESS_INFORMATION();
			try
			{
				#region Creating Proceess As User

				ProcessUtility.SECURITY_ATTRIBUTES saAttr = new ProcessUtility.SECURITY_ATTRIBUTES();
				saAttr.Length = Marshal.SizeOf(saAttr);
				bool bSuccess = ProcessUtility.DuplicateTokenEx( hToken, ProcessUtility.GENERIC_ALL_ACCESS, ref saAttr, 1, ProcessUtility.TokenPrimary, ref hDupToken );
			
				if ( false == bSuccess )
					throw new ApplicationException( "DuplicateTokenEx failed" );

				ProcessUtility.STARTUPINFO si=new ProcessUtility.STARTUPINFO();

				si.cb = Marshal.SizeOf(si);
				si.lpReserved = null;
				si.lpDesktop  = string.Empty;
				si.dwFlags = ProcessUtility.STARTF_USESHOWWINDOW;
				si.wShowWindow = ProcessUtility.SW_HIDE;

				bSuccess = ProcessUtility.CreateProcessAsUser(
					hDupToken							// client's access token
					, exepath							// file to execute
					, commandLine				// command line
					, ref saAttr					// pointer to process SECURITY_ATTRIBUTES
					, ref saAttr					// pointer to thread SECURITY_ATTRIBUTES
					, true								// handles are inheritable
					, 0									// creation flags
					, IntPtr.Zero	// pointer to new environment block
					, runningDir						// name of current directory
					, ref si					// pointer to STARTUPINFO structure
					, ref pi					// receives information about new process
				);
				#endregion

				if (bSuccess)
				{

					#region Waiting for terminating CreatedProcess
					debug("Waiting for BradaTro.UMPolling.ExPolling.exe to terminate" );

					IntPtr stopEventHandle=stopEvent.SafeWaitHandle.DangerousGetHandle();
					IntPtr[] handles=new IntPtr[2];
					handles[0]=pi.hProcess;
					handles[1]=stopEventHandle;

					ProcessUtility.WaitForMultipleObjects((UInt32)2, handles, false, uint.MaxValue );//holds the current thread while the Exe runs

					#endregion
				}
				else
				{
					//Failed to open the process, Get the Error Code
					int rtCode=Marshal.GetLastWin32Error();
					//throw a generic Exception
					throw new ApplicationException(string.Format("CreateProcessAsUser Error: {0}",rtCode.ToString()));
				}

				#region Unloading Profile

				//but the profile will not be immediately unloaded when you call UnloadUserProfile
				//because the registry cannot be unloaded when there are open handles to keys. 
				bool unloaded=ProcessUtility.UnloadUserProfile(hToken,profInfo.hProfile);
				//!which means the AdmPolling register will stay until you kill his process, which probily wont going to happen
				debug("Unloaded Profile "+unloaded);
				#endregion
			}
			finally
			{
				#region Cleanup
				if (pi.hProcess!=IntPtr.Zero)
					ProcessUtility.CloseHandle(pi.hProcess);
				if (pi.hThread!=IntPtr.Zero)
					ProcessUtility.CloseHandle(pi.hThread);
				if ( hDupToken != IntPtr.Zero )
					ProcessUtility.CloseHandle( hDupToken );
				#endregion
			}
		}

		void CreateProcess(string exepath,string runningDir,string commandLine,string username)
		{
			#region Initializing param for LoadUserProfile

			ProcessUtility.PROFILEINFO profInfo = new ProcessUtility.PROFILEINFO();
			profInfo.dwSize=Marshal.SizeOf(profInfo);
			profInfo.lpUserName=username;
            profInfo.lpProfilePath = null;
            profInfo.lpDefaultPath = null;
            profInfo.lpServerName = null;
            profInfo.lpPolicyPath = null;
			profInfo.hProfile=IntPtr.Zero;

			#endregion

			ProcessUtility.PROCESS_INFORMATION pi = new ProcessUtility.PROCESS_INFORMATION();
			try
			{
				#region Creating Proceess As local System

				ProcessUtility.SECURITY_ATTRIBUTES saAttr = new ProcessUtility.SECURITY_ATTRIBUTES();
				saAttr.Length = Marshal.SizeOf(saAttr);

				ProcessUtility.STARTUPINFO si=new ProcessUtility.STARTUPINFO();

				si.cb = Marshal.SizeOf(si);
				si.lpReserved = null;
				si.lpDesktop  = string.Empty;
				si.dwFlags = ProcessUtility.STARTF_USESHOWWINDOW;
				si.wShowWindow = ProcessUtility.SW_HIDE;

				bool bSuccess =ProcessUtility.CreateProcess(
					exepath						// file to execute
					, commandLine				// command line
					, ref saAttr					// pointer to process SECURITY_ATTRIBUTES
					, ref saAttr					// pointer to thread SECURITY_ATTRIBUTES
					, true								// handles are inheritable
					, 0									// creation flags
					, IntPtr.Zero	// pointer to new environment block
					, runningDir						// name of current directory
					, ref si					// pointer to STARTUPINFO structure
					, ref pi					// receives information about new process
				);
				#endregion

				if (bSuccess)
				{

					#region Waiting for terminating CreatedProcess
					debug("Waiting for BradaTro.UMPolling.EWSPolling.exe to terminate" );

					IntPtr stopEventHandle=stopEvent.SafeWaitHandle.DangerousGetHandle();
					IntPtr[] handles=new IntPtr[2];
					handles[0]=pi.hProcess;
					handles[1]=stopEventHandle;

					ProcessUtility.WaitForMultipleObjects((UInt32)2, handles, false, uint.MaxValue );//holds the current thread while the Exe runs

					#endregion
				}
				else
				{
					//Failed to open the process, Get the Error Code
					int rtCode=Marshal.GetLastWin32Error();
					//throw a generic Exception
					throw new ApplicationException(string.Format("CreateProcess Error: {0}",rtCode.ToString()));
				}
			}
			finally
			{
				#region Cleanup
				if (pi.hProcess!=IntPtr.Zero)
					ProcessUtility.CloseHandle(pi.hProcess);
				if (pi.hThread!=IntPtr.Zero)
					ProcessUtility.CloseHandle(pi.hThread);
		
				#endregion
			}
		}


		#region Console Display
		static void debug(string s)
		{
			Trace.WriteLine(s, _cat);
		}
		static void error(string s)
		{
			Trace.WriteLine("error:" + s, _cat);
		}
		static void warning(string s)
		{
			Trace.WriteLine("warning:" + s, _cat);
		}
		#endregion
	}
}
