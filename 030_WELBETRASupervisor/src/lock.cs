using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WELBETRA.Configuration;

namespace WELBETRA.Supervisor {

	/// <summary>
	/// Supervisor Lock remote object.  Manages a 'lock file'.
	/// The lock file is used to serialize DS and MMR activities
	/// when server is low on resources.
	/// </summary>
	public class Lock : MarshalByRefObject, ML.Remoting.IRemotingComponent {
		#region class fields
		private static string CATEGORY = "Lock";
		private static Lock INSTANCE = null;
		#endregion

		#region lock types
		/// <summary>
		/// The numeric values index lockText and are read back from the lock file text, so
		/// reordering or inserting members changes which text maps to which lock type.
		/// </summary>
		public enum LockType {
			None,
		//resource locks
			Pickup,
			Unclassified,
			Disk,
		//operation locks for supervisor
			NoStores,
			BackupInProgress,
		//meta-locks
			Unknown,
			ServiceOff
		}
		#endregion

		#region instance fields
		LockType activeLock;
		object lockToken;
		string[] lockText; //one entry per lock type
		string lockFile;
		#endregion

		public LockType CurrentLock {
			get { return activeLock; }
		}

		public Lock() {}

		#region private utility methods

		private void CreateLockStrings() {
			Trace.WriteLine(string.Format("Language: {0}", Thread.CurrentThread.CurrentCulture.Name), CATEGORY);

			// Size must match the number of LockType members; a member past the end would throw in
			// SetPhysicalLock or be unmatched in GetPhysicalLock.
			lockText = new string[8];
			lockText[(int) LockType.None] = string.Empty;
			lockText[(int) LockType.Pickup] = WELBETRA_Supervisor_Resources.PickupFolderExceededLimit;
			lockText[(int) LockType.Unclassified] = WELBETRA_Supervisor_Resources.UnclassifiedFolderExceededLimit;
			lockText[(int) LockType.Disk] = WELBETRA_Supervisor_Resources.DiskTresholdReached;
			lockText[(int) LockType.NoStores] = WELBETRA_Supervisor_Resources.NoArchiveStoresDefined;
			lockText[(int) LockType.BackupInProgress] = WELBETRA_Supervisor_Resources.BackupInProgress;
			// Unknown has no text of its own; it is only returned when the file text matches none
			// of these entries.
			lockText[(int) LockType.Unknown] = string.Empty;
			lockText[(int) LockType.ServiceOff] = WELBETRA_Supervisor_Resources.ServiceIsOff;
		}

		/// <summary>
		/// Returns None when no file exists, otherwise the type whose text equals the file
		/// contents, or Unknown if nothing matches.
		/// </summary>
		private LockType GetPhysicalLock() {
			LockType ret = LockType.None;

			lock (lockToken) {
				if (File.Exists(lockFile)) {
					// The writer appends a line break, so it is trimmed before comparing with the
					// stored texts.
					string text = File.ReadAllText(lockFile).TrimEnd('\r', '\n');
					//reset
					ret = LockType.Unknown;
					for (int i = 0; i < lockText.Length; ++i) {
						if (text.CompareTo(lockText[i]) == 0) {
							ret = (LockType) i;
							break;
						}
					} // for
				} // if File.Exists ...
			} // lock ...

			return ret;
		}

		private void SetPhysicalLock(LockType lockType) {
			lock (lockToken) {
				// Deleting a file that does not exist does not throw, so clearing is repeatable.
				if (lockType == LockType.None) { //delete it
					File.Delete(lockFile);
				}
				else {
					StreamWriter writer = null;
					try {
						writer = File.CreateText(lockFile);
						writer.WriteLine(lockText[(int) lockType]);
					}
					finally {
						if (writer != null)
							writer.Close();
					}
				} // if lockType == LockType.None ...
			} // lock ...
		}
		#endregion

		#region public methods

		/// <summary>
		/// Static factory method.
		/// </summary>
		/// <returns></returns>
		public static Lock CreateInstance() {
			if (INSTANCE == null)
				INSTANCE = new Lock();

			return INSTANCE;
		}

		/// <summary>
		/// Sets state of the lock to the specified lock type.  Also updates
		/// the lock file accordingly.
		/// </summary>
		/// <param name="lockType"></param>
		public void SetLock(LockType lockType) {
			try {
				// The in-memory state is updated only after the file write succeeds, so
				// CurrentLock never reports a lock that failed to reach disk.
				SetPhysicalLock(lockType);
				//update in-memory representation
				activeLock = lockType;
			}
			catch (Exception ex) {
				Trace.WriteLine("warning: Cannot set/reset lock file - " + ex.Message, CATEGORY);
			}
		}

		/// <summary>
		/// Do not allow accidental expiration.
		/// </summary>
		/// <returns>Null (lease is infinite).</returns>
		public override object InitializeLifetimeService() {
			return null;
		}
		#endregion

		#region IRemotingComponent members

		public bool Init(string ConfigDir) {
			Trace.WriteLine("Init Lock", CATEGORY);

			lockToken = new object();
			// The lock file sits in the same directory the monitor treats as the pickup folder.
			lockFile = Path.Combine(ConfigurationManager.AppSettings["DSTargetDir"].ToString(), "stop.lck");

			CreateLockStrings();
			// Adopts whatever lock file survived a previous run instead of assuming None.
			activeLock = GetPhysicalLock();

			Trace.WriteLine("Init complete.", CATEGORY);
			return true;
		}

		public void UnInit() {
			Trace.WriteLine("UnInit", CATEGORY);
		}
		#endregion
	} // class Lock
} // namespace WELBETRA.Supervisor
