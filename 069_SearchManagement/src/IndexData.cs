/*
 * Holds one search index's record, which is saved to XML, along with flags that the job scheduler
 * uses while running. Properties marked XmlAttribute become attributes of an index element.
 * Properties marked XmlIgnore, such as Active, MessagesProcessed and SubIndexes, exist only in
 * memory and are lost on a save and load. Load and Save wrap the record in an IndexRoot, so the
 * file holds a root element around a single index element. State, Error and SubIndexData are small
 * holders for an index's status, a next operation and a document-id range.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using Search.Common;

namespace Search.Management
{
	/// <summary>
	/// Summary description for IndexData.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName="index", Namespace="")]
	public class IndexData
	{
		#region IndexData specific members

		private const string cat = "IndexData";
		private string databaseGuid;
		private bool active = false;
		private string cookie;
		private string reIndex;
		private long timeStamp;
		private long localTimeStamp;
		private long latestTimeStamp = 0;
		private IndexState currentState;
		private MergeState mergeState;
		private bool indexing = false;
		private bool hold = false;
		private bool searchInProgress = false;
		private Dictionary<int, SubIndexData> subIndexes;
		private string indexPath;
		private int autoStopLimit;
		private int maxFiles;
		private int messagesProcessed = 0;
		private bool processFailed = false;

		/// <summary>
		/// Written as the dbid attribute; JobQueue traces this value to identify each index it
		/// queues.
		/// </summary>
		[XmlAttribute( AttributeName="dbid")]
		public string DatabaseGuid
		{
			get { return databaseGuid; }
			set { databaseGuid = value; }
		}

		/// <summary>
		/// Not persisted; when an index is neither busy nor merging, JobQueue reads this flag and,
		/// if it is set, gives the index the medium priority weight.
		/// </summary>
		[XmlIgnore]
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		[XmlAttribute(AttributeName="cookie")]
		public string Cookie
		{
			get { return cookie; }
			set { cookie = value; }
		}

		[XmlAttribute( AttributeName="reindex")]
		public string ReIndex
		{
			get { return reIndex; }
			set { reIndex = value; }
		}

		[XmlAttribute(AttributeName="timestamp")]
		public long TimeStamp
		{
			get { return timeStamp; }
			set { timeStamp = value; }
		}

		[XmlAttribute(AttributeName="localtimestamp")]
		public long LocalTimeStamp
		{
			get { return localTimeStamp; }
			set { localTimeStamp = value; }
		}

		/// <summary>
		/// Starts at 0 on every new instance, because it is ignored by the serializer and never
		/// restored from the file.
		/// </summary>
		[XmlIgnore]
		public long LatestTimeStamp
		{
			get { return latestTimeStamp; }
			set { latestTimeStamp = value; }
		}

		/// <summary>
		/// Saved as an attribute; JobQueue treats Search or Index here as busy and gives the index
		/// high priority.
		/// </summary>
		[XmlAttribute( AttributeName="currentstate")]
		public IndexState CurrentState
		{
			get { return currentState; }
			set
			{
				currentState = value;
				//make it writable - indexaccess changes it first (directly by the index management)
			}
		}

		/// <summary>
		/// Any value other than None also counts as busy for JobQueue, whatever CurrentState holds.
		/// </summary>
		[XmlAttribute( AttributeName="mergestate")]
		public MergeState MergeState
		{
			get { return mergeState; }
			set { mergeState = value; }
		}

		[XmlIgnore]
		public bool Indexing
		{
			get { return indexing; }
			set { indexing = value; }
		}

		/// <summary>
		/// JobQueue overwrites this on every RefreshQueue, setting it true only during its
		/// constructor's first build and false afterwards.
		/// </summary>
		[XmlIgnore]
		public bool ProcessFailed
		{
			get { return this.processFailed; }
			set { this.processFailed = value; }
		}

		/// <summary>
		/// Persisted, so a hold survives a restart; in GetNextJob a held index never sets the flag
		/// that makes the queue rebuild, even when it is busy.
		/// </summary>
		[XmlAttribute( AttributeName="hold")]
		public bool Hold
		{
			get { return hold; }
			set { hold = value; }
		}

		[XmlIgnore]
		public bool SearchInProgress
		{
			get { return searchInProgress; }
			set { searchInProgress = value; }
		}


		/// <summary>
		/// Keyed by an integer sub-index number and kept out of the XML, so after Load it stays
		/// null until something assigns it.
		/// </summary>
		[XmlIgnore]
		public Dictionary<int, SubIndexData> SubIndexes
		{
			get { return subIndexes; }
			set { subIndexes = value; }
		}

		[XmlIgnore]
		public string IndexPath
		{
			get { return indexPath; }
			set { indexPath = value; }
		}
		[XmlAttribute( AttributeName="autostoplimit")]
		public int AutoStopLimit
		{
			get { return autoStopLimit; }
			set { autoStopLimit = value; }
		}

		[XmlAttribute( AttributeName="maxfiles")]
		public int MaxFiles
		{
			get { return maxFiles; }
			set { maxFiles = value; }
		}

		/// <summary>
		/// JobQueue ranks idle, inactive indexes by this count: 700 or more is high, 1 to 699 is
		/// medium, and 0 is low.
		/// </summary>
		[XmlIgnore]
		public int MessagesProcessed
		{
			get { return messagesProcessed; }
			set { messagesProcessed = value; }
		}

		/// <summary>
		/// Reads a file shaped as root/index and returns only the inner record; if the index
		/// element is absent, the result is null, and a missing file makes the StreamReader throw.
		/// </summary>
		public static IndexData Load(string path)
		{

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(IndexRoot));

			using (StreamReader reader = new StreamReader(path))
			{
				IndexRoot  root =  (IndexRoot )xmlSerializer.Deserialize(reader);
				return root.index;
			}
		}

		/// <summary>
		/// Creates or overwrites the file at path and writes only the attributes, so every
		/// XmlIgnore value is dropped.
		/// </summary>
		public static void Save(string path, IndexData indexData)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(IndexRoot));
			IndexRoot  root = new IndexRoot();
			root.index = indexData;
			using (StreamWriter writer = new StreamWriter(path))
			{
				xmlSerializer.Serialize(writer,root);
			}
		}

		#endregion IndexData specific members
	}


	/// <summary>
	/// Wrapper that exists only so the file's outer element is root and the record sits in a child
	/// element named index.
	/// </summary>
	[XmlRoot(ElementName="root")]
	public class IndexRoot
	{
		[XmlElement(ElementName="index")]
		public IndexData index;
	}

	#region Individual Parameters

	/// <summary>
	/// Operation types supported by Index Access
	/// </summary>
	[Serializable]
	public enum IndexOperation
	{
		Search,
		Index,
		Statistics
	}

	#region SubIndexData
	/// <summary>
	/// Summary description for SubIndexData .
	/// </summary>
	[Serializable]

	public class SubIndexData 
	{
		/// <summary>
		/// Together with lastDocId, bounds the document ids one sub-index covers; nothing here
		/// checks that first is not greater than last.
		/// </summary>
		private long firstDocId;
		private long lastDocId;

		public long FirstDocId
		{
			get
			{
				return this.firstDocId;
			}
			set
			{
				this.firstDocId = value;
			}
		}

		public long LastDocId
		{
			get
			{
				return this.lastDocId;
			}
			set
			{
				this.lastDocId = value;
			}
		}
	}
	#endregion SubIndexData 

	#region Error
	/// <summary>
	/// Summary description for Error .
	/// </summary>
	[Serializable]
	public class Error  
	{
		private IndexState nextOperation;

		public IndexState NextOperation
		{
			get
			{
				return this.nextOperation;
			}
			set
			{
				this.nextOperation = value;
			}
		}
	}
	#endregion Error

	#region State
	/// <summary>
	/// Summary description for State .
	/// </summary>
	[Serializable]
	public class State  
	{
		/// <summary>
		/// Readonly, as is mergeState, so the index and merge states are fixed when the State is
		/// built; the other fields stay settable.
		/// </summary>
		private readonly IndexState indexState;
		private readonly MergeState mergeState;
		private Store.Core.Cookie cookie;
		private bool processFailed;
		private Dictionary<int, SubIndexData> subIndexes;
		private long latestTimeStamp;


		public IndexState IndexState
		{
			get
			{
				return this.indexState;
			}
		}

		public MergeState MergeState
		{
			get
			{
				return this.mergeState;
			}
		}

		public Store.Core.Cookie Cookie
		{
			get
			{
				return this.cookie;
			}
			set
			{
				this.cookie = value;
			}
		}

		public bool ProcessFailed
		{
			get
			{
				return this.processFailed;
			}
			set
			{
				this.processFailed = value;
			}
		}


		public Dictionary<int, SubIndexData> SubIndexes
		{
			get
			{
				return this.subIndexes;
			}
			set
			{
				this.subIndexes = value;
			}
		}

		public long LatestTimeStamp
		{
			get
			{
				return this.latestTimeStamp;
			}
			set
			{
				this.latestTimeStamp = value;
			}
		}

		/// <summary>
		/// Internal, so only this assembly can build a State; latestTimeStamp is not a parameter
		/// and starts at 0.
		/// </summary>
		internal State(IndexState state , MergeState mergeState , Store.Core.Cookie cookie , Dictionary<int, SubIndexData> subIndexes , bool processFailed)
		{
			this.indexState = state;
			this.cookie = cookie;
			this.subIndexes = subIndexes;
			this.mergeState = mergeState;
			this.processFailed = processFailed;
		}
	}
	#endregion State

	#region IndexElements
	/// <summary>
	/// Summary description for IndexElements .
	/// </summary>
	[Serializable]
	internal class IndexElements 
	{

	}
	#endregion IndexElements

	#endregion Individual Parameters
}
