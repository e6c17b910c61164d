// Stand-in for ADODB.ConnectionClass over Exchange OLE DB (see ExchangeStore.cs): opening a store
// URL checks that its folder exists.
using System.IO;
using System.Runtime.InteropServices;

namespace ADODB
{
	public class ConnectionClass
	{
		private string folder;

		public string Provider { get; set; }

		public string ConnectionString { get; set; }

		public int State
		{
			get { return (int)(folder != null ? ObjectStateEnum.adStateOpen : ObjectStateEnum.adStateClosed); }
		}

		internal string Folder
		{
			get { return folder; }
		}

		public void Open(string ConnectionString, string UserID, string Password, int Options)
		{
			string path = ExchangeStore.Folder(ConnectionString);
			if (!Directory.Exists(path))
				throw new COMException("Object not found: " + ConnectionString, ExchangeStore.E_NOTFOUND);
			folder = path;
		}

		public void Close()
		{
			if (folder == null)
				ExchangeStore.Closed("connection");
			folder = null;
		}
	}
}
