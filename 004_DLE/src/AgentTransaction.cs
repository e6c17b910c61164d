/*
 * Collects one item's serialized object graph and its named binary payloads, then uploads them
 * through a data-access uploader inside a transaction. Object bytes are buffered in memory by
 * WriteObjectStream. Each binary goes to its own temporary file, opened by CreateBinaryStream and
 * filled by WriteCurrentStream, with the name-to-path map kept in _hashFiles. Transfer
 * deserializes the buffered Hashtable, letting the uploader bind types and passing the file map to
 * the surrogate selector, and then calls Upload. The object enlists in the caller's transaction,
 * so Commit deletes the temporary files and Rollback aborts. After an abort, every write and
 * Transfer throws.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting.Lifetime;
using System.Diagnostics;
using System.Transactions;
using DLE.Base;

namespace DLE
{
	public class AgentTransaction:MarshalByRefObject, ISponsor, IDisposable, ISinglePhaseNotification, IEnlistmentNotification
	{
		private const string _cat = "DLEAgent";
		private Hashtable _hashFiles = new Hashtable();
		private IDalUpload _uploader;
		private string _tempPath;
		private Stream _objectsStream;
		private Stream _currentBinStream;
		private bool _bDisposed = false;
		private DataItem _item;
		private Transaction _xact;

		/// <summary>
		/// With a null transaction nothing calls Commit or Rollback, so the owner must call Dispose
		/// or Abort to remove the temporary files.
		/// </summary>
		internal AgentTransaction(DataItem item, Transaction xact, IDalUpload uploader, string tempPath)
		{
			_xact = xact;
			_item = item;
			_uploader = uploader;
			_tempPath = tempPath;
			if ( xact != null )
			{
				xact.EnlistVolatile( this, EnlistmentOptions.None);
			}
		}
		/// <summary>
		/// Lease properties can be set only while the lease is Initial. The lease lapses two
		/// seconds after the last call unless this object, as its own sponsor, renews it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// set up sponsorship
			ILease lease = ( ILease ) base.InitializeLifetimeService();
			if ( lease.CurrentState == LeaseState.Initial )
			{
				lease.InitialLeaseTime = TimeSpan.FromSeconds( 2.0);
				lease.SponsorshipTimeout = TimeSpan.FromSeconds( 2.0);
				lease.RenewOnCallTime = TimeSpan.FromSeconds( 2.0);
				lease.Register( this);
			}
			return lease;
		}

		/// <summary>
		/// Chunks are appended in call order, so the object graph may arrive across several calls.
		/// </summary>
		public void WriteObjectStream(byte[] data)
		{
			if ( _bAborted )
			{
				Trace.WriteLine( "WOS: Transaction was aborted", _cat);
				throw new ApplicationException( "WOS failed because transaction was aborted");
			}
			if ( _objectsStream == null )
			{
				_objectsStream = new MemoryStream( 16384);
			}
			_objectsStream.Write( data, 0, data.Length);
		}
		/// <summary>
		/// Each call gets a fresh GUID-named file. Reusing a name points it at the new file and
		/// drops the old path from the map. Opening a new file closes the previous one, so only one
		/// binary is open at a time.
		/// </summary>
		public void CreateBinaryStream(string name)
		{
			if ( _bAborted )
			{
				Trace.WriteLine( "CBS: Transaction was aborted", _cat);
				throw new ApplicationException( "CBS failed because transaction was aborted");
			}
			try
			{
				string filePath = Path.Combine( _tempPath, Guid.NewGuid().ToString());
				// The path is recorded before the file is opened, so Dispose still tries to delete
				// it if opening fails.
				_hashFiles[ name] = filePath;
				if ( _currentBinStream != null )
				{
					_currentBinStream.Close();
					_currentBinStream = null;
				}
				_currentBinStream = new FileStream( filePath, FileMode.Create, FileAccess.Write);
			}
			catch ( Exception ex)
			{
				Trace.WriteLine( "ERROR: CBS: exception: " + ex.Message, _cat);
				throw;
			}
		}
		/// <summary>
		/// Writes the whole buffer and closes the file at once, leaving no current stream; later
		/// WriteCurrentStream calls write nothing until another binary is opened.
		/// </summary>
		public void CreateBinaryStream(string name, byte[] buffer)
		{
			if ( _bAborted )
			{
				Trace.WriteLine( "CBS2: Transaction was aborted", _cat);
				throw new ApplicationException( "CBS2 failed because transaction was aborted");
			}
			try
			{
				string filePath = Path.Combine( _tempPath, Guid.NewGuid().ToString());
				_hashFiles[ name] = filePath;
				if ( _currentBinStream != null )
				{
					_currentBinStream.Close();
					_currentBinStream = null;
				}
				_currentBinStream = new FileStream( filePath, FileMode.Create, FileAccess.Write);
				_currentBinStream.Write( buffer, 0, buffer.Length);
				_currentBinStream.Close();
				_currentBinStream = null;
			}
			catch ( Exception ex)
			{
				Trace.WriteLine( "ERROR: CBS:2 exception: " + ex.Message, _cat);
				throw;
			}
		}

		public void WriteCurrentStream(byte[] data)
		{
			if ( _bAborted )
			{
				Trace.WriteLine( "WBS: Transaction was aborted", _cat);
				throw new ApplicationException( "WBS failed because transaction was aborted");
			}
			try
			{
				// Data written while no binary stream is open is dropped.
				if ( _currentBinStream != null )
				{
					_currentBinStream.Write( data, 0, data.Length);
				}
			}
			catch ( Exception ex)
			{
				Trace.WriteLine( "ERROR: WBS: exception: " + ex.Message, _cat);
				throw;
			}
		}
		public bool Transfer(out Hashtable refs)
		{
			if ( _bAborted )
			{
				Trace.WriteLine( "Transfer: Transaction was aborted", _cat);
				throw new ApplicationException( "Transfer failed because transaction was aborted");
			}
			refs = null;
			bool bSuccess = false;
			// Closing flushes the last binary so its file is complete before deserialization
			// refers to it.
			if ( _currentBinStream != null )
			{
				_currentBinStream.Close();
				_currentBinStream = null;
			}
			try
			{
				// A caller in another process passes no transaction (Mono cannot serialize one); the
				// transfer then runs in a transaction of its own.
				using ( TransactionScope scope = _xact != null ? new TransactionScope( _xact) : new TransactionScope())
				{
					// Rewinds the buffer, which was left positioned at its end by the writes.
					_objectsStream.Seek( 0, SeekOrigin.Begin);
					IFormatter f = new BinaryFormatter();
					SerializationSelectorHelper ssh = new SerializationSelectorHelper();
					f.SurrogateSelector = ssh;
					// Lets the uploader choose the concrete type for each serialized assembly and
					// type name.
					f.Binder = new TypeResolver( _uploader);
					foreach ( DictionaryEntry de in _hashFiles)
					{
						ssh.AddFileRef( (string)de.Key, (string)de.Value);
					}
					Hashtable objects = ( Hashtable ) f.Deserialize( _objectsStream);
			
					refs = _uploader.Upload( objects);
					// A null result counts as failure: the scope is disposed without Complete, so
					// its work rolls back, and the method returns false rather than throwing.
					if ( refs != null )
					{
						scope.Complete();
						bSuccess = true;
						
					}
					else
					{
						Trace.WriteLine( "ERROR: Transfer: DAL did not return any references, transaction will be aborted", _cat);
					}
				}
			}
			catch ( Exception ex)
			{
				Trace.WriteLine( string.Format( "ERROR: Transfer: failed to transfer an item[{0}]", ex.Message), _cat);
				throw;
			}
			return bSuccess;
		}
		public void Abort()
		{
			Trace.WriteLine( "WARNING: Aborting", _cat);
			_bAborted = true;
			Dispose();
		}
		
		#region implementation of ISponsor
		/// <summary>
		/// Keeps the lease alive in two-second steps until disposal, then returns zero so remoting
		/// can release the object.
		/// </summary>
		public TimeSpan Renewal(ILease lease)
		{
			if ( _bDisposed )
			{
				return TimeSpan.Zero;
			}
			return TimeSpan.FromSeconds( 2.0);
		}
		#endregion
		#region implementation of IDisposable
		/// <summary>
		/// Runs at most once. An exception ends the cleanup and is traced, not rethrown, and the
		/// object is marked disposed either way.
		/// </summary>
		public void Dispose()
		{
			if ( !_bDisposed )
			{
				try
				{
					if ( _objectsStream != null )
					{
						_objectsStream.Close();
						_objectsStream = null;
					}
					if ( _currentBinStream != null )
					{
						_currentBinStream.Close();
						_currentBinStream = null;
					}
					// try deleting all files
					foreach ( string filePath in _hashFiles.Values)
					{
						File.Delete( filePath);
					}
				}
				catch ( Exception ex)
				{
					Trace.WriteLine( "Exception while disposing: " + ex.Message, _cat);
				}
				_bDisposed = true;
			}
		}
		#endregion		
		#region implementation of ISinglePhaseNotification
		public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
		{
			Dispose();
			singlePhaseEnlistment.Done();
		}

		#endregion
		#region implementation of IEnlistmentNotification
		public void Commit(Enlistment enlistment)
		{
			Dispose();
			enlistment.Done();
		}
		/// <summary>
		/// Only acknowledges; the temporary files stay until Dispose is called.
		/// </summary>
		public void InDoubt(Enlistment enlistment)
		{
			enlistment.Done();
		}
		/// <summary>
		/// Always votes prepared, since this enlistment holds nothing that must be made durable.
		/// </summary>
		public void Prepare(PreparingEnlistment preparingEnlistment)
		{
			preparingEnlistment.Prepared();
		}
		/// <summary>
		/// Marks the transaction aborted and deletes its files, so any later call from the client
		/// fails.
		/// </summary>
		public void Rollback(Enlistment enlistment)
		{
			Abort();
			enlistment.Done();
		}
		#endregion
		
		private bool _bAborted = false;
	}
	/// <summary>
	/// Uses the uploader's ResolveType when there is one; otherwise loads the type by its
	/// "type,assembly" name.
	/// </summary>
	internal class TypeResolver:SerializationBinder
	{
		internal TypeResolver( IDalUpload dalUpload)
		{
			_uploader = dalUpload;
		}
		public override Type BindToType(string assemblyName, string typeName)
		{
			if ( _uploader != null )
			{
				return	_uploader.ResolveType( assemblyName, typeName);
			}
			return Type.GetType( string.Format( "{0},{1}", typeName, assemblyName));
		}
		private IDalUpload _uploader;
	}
}
