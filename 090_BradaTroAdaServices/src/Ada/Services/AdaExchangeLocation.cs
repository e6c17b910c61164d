using System;

namespace BradaTro.Ada.Services
{
	/// <summary>
	/// An Exchange mailbox or public folder store known to the directory.
	/// </summary>
	[Serializable]
	public class AdaExchangeLocation
	{
		private string adsPath;
		private string name;
		private string email;
		private string server;
		private string storeName;
		private bool isLocal;
		private ExLocationType type;

		public AdaExchangeLocation()
		{
		}

		public AdaExchangeLocation(string adsPath, string name, string email, string server, string storeName,
			bool isLocal, ExLocationType type)
		{
			this.adsPath = adsPath;
			this.name = name;
			this.email = email;
			this.server = server;
			this.storeName = storeName;
			this.isLocal = isLocal;
			this.type = type;
		}

		/// <summary>
		/// Directory path of the location; archive locations name their source by it.
		/// </summary>
		public string ADSPath
		{
			get { return adsPath; }
			set { adsPath = value; }
		}

		public string Name
		{
			get { return name; }
		}

		public string Email
		{
			get { return email; }
		}

		public string Server
		{
			get { return server; }
		}

		public string StoreName
		{
			get { return storeName; }
		}

		/// <summary>
		/// True when the store lives on this machine's Exchange server.
		/// </summary>
		public bool IsLocal
		{
			get { return isLocal; }
		}

		public ExLocationType Type
		{
			get { return type; }
		}
	}
}
