using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

namespace ML.NS
{
	/// <summary>
	/// Collects a message source written in chunks, as the store hands it out, and gives it back
	/// whole. A source the store keeps compressed is GZip data (the logging CompressionFilter
	/// writes it with GZipStream, the store gateways read it back the same way); it is
	/// decompressed when the writing is finished.
	/// </summary>
	internal class SourceBuffer
	{
		private const string _cat = "NotificationServices";

		private readonly bool m_bCompressed;
		private MemoryStream m_Data = new MemoryStream();
		private bool m_bFlushed;

		public SourceBuffer(bool compressed)
		{
			m_bCompressed = compressed;
		}

		public bool Flushed
		{
			get { return m_bFlushed; }
		}

		/// <summary>
		/// Appends a chunk; a null or empty chunk adds nothing.
		/// </summary>
		public void Write(byte[] data)
		{
			if (m_bFlushed)
				throw new InvalidOperationException("The data is already complete (Flush was called)");
			if (data != null && data.Length > 0)
				m_Data.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Ends the writing; compressed data is decompressed here. A second call does nothing.
		/// </summary>
		public void Flush()
		{
			if (m_bFlushed)
				return;
			m_bFlushed = true;

			if (!m_bCompressed)
				return;

			byte[] raw = m_Data.ToArray();
			// GZip data starts with 1F 8B; data marked compressed without it is taken as it is.
			if (raw.Length < 2 || raw[0] != 0x1f || raw[1] != 0x8b)
			{
				Trace.WriteLine("WARNING: source marked compressed is not GZip data, taken as it is", _cat);
				return;
			}

			MemoryStream plain = new MemoryStream();
			using (GZipStream zip = new GZipStream(new MemoryStream(raw), CompressionMode.Decompress))
			{
				zip.CopyTo(plain);
			}
			m_Data = plain;
		}

		/// <summary>
		/// The whole (decompressed) data, from its start; flushes first.
		/// </summary>
		public MemoryStream GetData()
		{
			Flush();
			return new MemoryStream(m_Data.GetBuffer(), 0, (int) m_Data.Length, false);
		}

		public void Release()
		{
			m_Data = new MemoryStream();
		}
	}
}
