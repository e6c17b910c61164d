using System;
using System.IO;

namespace dtSearch.Engine
{
	/// <summary>
	/// Documents handed to an IndexJob one by one (IndexJob.DataSourceToIndex). The job calls
	/// Rewind once, then GetNextDoc until it returns false. After each GetNextDoc returning true
	/// the source has set DocName and the content (DocText, DocBytes, DocStream, or DocIsFile with
	/// the file's path in DocName) and DocFields ("name\tvalue\t" pairs, "*name" or "**name");
	/// before the following call, the job has set DocId to the DocId the document got, or
	/// WasDocError and DocError when it could not be indexed. A document with no content at all is
	/// such an error. After the job, DocId still holds the last DocId given.
	/// </summary>
	public abstract class DataSource
	{
		private string docName;
		private string docDisplayName;
		private string docText;
		private byte[] docBytes;
		private Stream docStream;
		private bool docIsFile;
		private string docFields;
		private DateTime docModifiedDate;
		private int docId;
		private bool wasDocError;
		private string docError;

		protected DataSource()
		{
		}

		/// <summary>
		/// Moves to the next document; false when there are no more.
		/// </summary>
		public abstract bool GetNextDoc();

		/// <summary>
		/// Goes back to before the first document.
		/// </summary>
		public abstract bool Rewind();

		/// <summary>
		/// The name the document is known by (ActionRemoveListed removes by it); with DocIsFile,
		/// the path of the file to index.
		/// </summary>
		public string DocName
		{
			get { return docName; }
			set { docName = value; }
		}

		public string DocDisplayName
		{
			get { return docDisplayName; }
			set { docDisplayName = value; }
		}

		public string DocText
		{
			get { return docText; }
			set { docText = value; }
		}

		/// <summary>
		/// The document as bytes in any format the engine converts (text, HTML, RTF).
		/// </summary>
		public byte[] DocBytes
		{
			get { return docBytes; }
			set { docBytes = value; }
		}

		/// <summary>
		/// The document as a stream, read to its end; same formats as DocBytes.
		/// </summary>
		public Stream DocStream
		{
			get { return docStream; }
			set { docStream = value; }
		}

		public bool DocIsFile
		{
			get { return docIsFile; }
			set { docIsFile = value; }
		}

		public string DocFields
		{
			get { return docFields; }
			set { docFields = value; }
		}

		public DateTime DocModifiedDate
		{
			get { return docModifiedDate; }
			set { docModifiedDate = value; }
		}

		/// <summary>
		/// Set by the engine: the DocId of the document last indexed.
		/// </summary>
		public int DocId
		{
			get { return docId; }
			set { docId = value; }
		}

		/// <summary>
		/// Set by the engine: true when the document last handed over could not be indexed.
		/// </summary>
		public bool WasDocError
		{
			get { return wasDocError; }
			set { wasDocError = value; }
		}

		/// <summary>
		/// Set by the engine: why the document last handed over could not be indexed.
		/// </summary>
		public string DocError
		{
			get { return docError; }
			set { docError = value; }
		}
	}
}
