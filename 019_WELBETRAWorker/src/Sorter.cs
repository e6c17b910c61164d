/*
 * Maps the date ranges of the configured database list to queue numbers and store GUIDs, held in
 * an in-memory DataTable. The Worker asks for the queue that covers an email date, then for the
 * GUID of that queue. ResetQueues rebuilds the table after configuration changes.
 */
namespace WELBETRA.Worker {
	using System;
	using System.Data;
	using System.Runtime.Remoting;

	using System.Diagnostics;
	using WELBETRA.Configuration;

	[Serializable]
	class Sorter	{
		private const string CATEGORY = "Worker";

		private DataTable queueTable;
		private Config config;
		private Config Config {
			get {
				if (config == null) {
					config = Config.CreateInstance();
				}
				return config;
			}
		}

		public Sorter() {
			CreateQueues();
		}

		#region Private stuff
		/// <summary>
		/// Each list entry becomes a row numbered by its index, so the third entry is queue 2. The
		/// from value is the start of its first day and the to value is the last second of its last
		/// day, so whole days match. With no config or list the table stays as it was, and a
		/// RemotingException is logged and swallowed.
		/// </summary>
		private void CreateQueues() {
			try{
				if (Config != null && Config.DatabaseList != null) {

					queueTable = new DataTable("Queues");
					queueTable.Columns.Add("number", System.Type.GetType("System.Int32"));
					queueTable.Columns.Add("from", System.Type.GetType("System.DateTime"));
					queueTable.Columns.Add("to", System.Type.GetType("System.DateTime"));
					queueTable.Columns.Add("guid", System.Type.GetType("System.Guid"));

					for (int i = 0; i < Config.DatabaseList.Length; i++) {
						DateTime fromDate = Config.DatabaseList[i].FromDate;
						DateTime toDate = Config.DatabaseList[i].ToDate;
						
						queueTable.Rows.Add( new object[] { i, fromDate.ToString("yyyy-MM-dd 00:00:00"), toDate.ToString("yyyy-MM-dd 23:59:59"), Config.DatabaseList[i].StoreGuid});
					}
				}
			}
			catch(RemotingException e){
				Trace.WriteLine("warning: Cannot connect to remoting services - " + e.Message, CATEGORY);
				
				return;
			}
		}
		#endregion

		public void ResetQueues(){
			CreateQueues();
		}

		/// <summary>
		/// Returns the number of the first row whose range contains the date at midnight. It
		/// returns -1 when no table exists, -2 when the number cannot be parsed, and -3 when no
		/// range matches.
		/// </summary>
		public int GetQueue(DateTime emailDate) {

			// undefined queue
			int queue = -1;
			if (queueTable != null) {
				DataRow[] rows = queueTable.Select(string.Format("from <= '{0}' and to >= '{0}'", emailDate.ToString("yyyy-MM-dd")));
				if (rows.Length > 0) {
					// get queue number for given store date range.
					if (int.TryParse(rows[0]["number"].ToString(), out queue) == false) {
						// invalid queue number
						queue = -2;
					}
				}
				else {
					// store not defined
					queue = -3;
				}
			}

			return queue;
		}

		public Guid GetStoreGuid(int queueNumber) {

			Guid storeGuid = new Guid("0".PadLeft(32, '0'));

			if (queueTable != null) {
				DataRow[] rows = queueTable.Select(string.Format("number = {0}", queueNumber));
				if (rows.Length > 0) {
					// get store guid for given queue number.
					storeGuid = new Guid(rows[0]["guid"].ToString());
				} 
			}

			return storeGuid;
		}
	}
}
