/*
 * Exposes one search index's operations as a remotable object. The constructor takes the index
 * details and gets an engine from EngineFactory. Every public method traces its entry with the
 * store GUID, passes the call unchanged to that engine, traces its exit and returns the engine's
 * result. If the engine throws, the exit trace is skipped and the exception goes to the caller.
 */
namespace Search.Meta.Engine
{
	using System;
	using System.Collections.Generic;

	using System.Diagnostics;

	using Store.Dal.Elements.Email;

	public class MetaEngine : MarshalByRefObject
	{

		/// <summary>
		/// Trace category built from the AppDomain friendly name with ".exe", slashes, backslashes,
		/// '*' and '?' removed; a domain named "Indexer.exe" gives "Meta.Engine.Indexer".
		/// </summary>
		readonly string CATEGORY = string.Format( "Meta.Engine.{0}", AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "").Replace("/", "").Replace("\\", "").Replace("*", "").Replace("?", "") );
		
		private IndexDetails index;
		private IEngine engine;
		/// <summary>
		/// Same store GUID that every trace line in this class reports.
		/// </summary>
		internal Guid StoreId
		{
			get { return index.MetaEngineConfiguration.StoreGuid; }
		}

		public MetaEngine(IndexDetails index )
		{
			this.index = index;
			// The engine is chosen once here, and every later call goes to this same engine for
			// the life of the object.
			engine = EngineFactory.GetEngine( index );
		}

		public void RebuildSchema()
		{
			Trace.WriteLine( string.Format( ">>RebuildSchema [{0}]", index.MetaEngineConfiguration.StoreGuid.ToString() ), CATEGORY);
			engine.RecreateDatabase();
			Trace.WriteLine( "<<RebuildSchema", CATEGORY);
		}

		public void Merge()
		{
			Trace.WriteLine( string.Format( ">>Merge [{0}]", index.MetaEngineConfiguration.StoreGuid.ToString() ), CATEGORY);
			engine.Merge();
			Trace.WriteLine( "<<Merge", CATEGORY);
		}

		/// <summary>
		/// Adds a batch of documents
		/// </summary>
		/// <param name="messages">dictionary with messageId as key</param>
		public void AddDocuments( int subIndex, Dictionary<int, DetailedMessage > messages)
		{
			// messages must be non-null because its Count is read for the trace; the output reads
			// "[guid-subIndex] - [count]".
			Trace.WriteLine( string.Format( ">>AddDocuments [{0}-{2}] - [{1}]", index.MetaEngineConfiguration.StoreGuid.ToString(), messages.Count, subIndex ), CATEGORY);
			engine.AddMessages(subIndex, messages);
			Trace.WriteLine( "<<AddDocuments", CATEGORY);
		}

		/// <summary>
		/// Removes a batch of documents
		/// </summary>
		/// <param name="messageIds">list of messageids</param>
		public void RemoveDocuments(List<int> messageIds)
		{
			Trace.WriteLine( string.Format( ">>RemoveDocuments [{0}] - [{1}]", index.MetaEngineConfiguration.StoreGuid.ToString(), messageIds.Count ), CATEGORY);
			engine.RemoveMessages(messageIds);
			Trace.WriteLine( "<<RemoveDocuments", CATEGORY);
		}

		/// <summary>
		/// Change the tags of documents
		/// </summary>
		public void ChangeDocumentTags(List<TagUpdate> messages )
		{
			Trace.WriteLine( string.Format( ">>ChangeDocumentTags [{0}] - [{1}]", index.MetaEngineConfiguration.StoreGuid.ToString(), messages.Count ), CATEGORY);
			engine.ChangeTags(messages);
			Trace.WriteLine( "<<ChangeDocumentTags", CATEGORY);
		}

		/// <summary>
		/// Gets index database info
		/// </summary>
		public DBInfo GetStatistics()
		{
			Trace.WriteLine( string.Format( ">>GetStatistics [{0}]", index.MetaEngineConfiguration.StoreGuid.ToString() ), CATEGORY);
			DBInfo ret = engine.GetStatistics();
			Trace.WriteLine( "<<GetStatistics", CATEGORY);
			return ret;
		}

		public SearchFilterInfo GetSearchFilter(string[] indexList, string[] users, SearchQuery query)
		{
			// indexList must be non-null because its Length is traced before the engine call.
			Trace.WriteLine( string.Format( ">>GetSearchFilter [{0}], index list count: [{1}]", index.MetaEngineConfiguration.StoreGuid.ToString(), indexList.Length), CATEGORY);
			SearchFilterInfo ret = engine.GetSearchFilter(indexList, users, query);
			Trace.WriteLine( "<<GetSearchFilter", CATEGORY);
			return ret;
		}

		public SearchFilterInfo GetDocumentId( string[] indexList, int messageId, string[] users )
		{
			string format = ">>GetDocumentId [{0}], index list count: [{3}], msgId: [{1}], users: [|{2}|],";
			// users may be null and is traced as NULL, but indexList is read directly; placeholder
			// 3 carries its length.
			Trace.WriteLine(string.Format(format, index.MetaEngineConfiguration.StoreGuid.ToString(), messageId, users == null ? "NULL" : users.Length.ToString(), indexList.Length ), CATEGORY);
			// The engine takes users before messageId, the reverse of this method's own parameter
			// order.
			SearchFilterInfo ret = engine.GetDocumentId(indexList, users, messageId );
			Trace.WriteLine( "<<GetDocumentId", CATEGORY);
			return ret; 
		}

		/// <summary>
		/// Returning null gives the remoting lease no expiry, so remote proxies to this object are
		/// not disconnected after the default lease time.
		/// </summary>
		public override object  InitializeLifetimeService()
		{
 			return null;
		}
	}
}
