// Stand-in for ADODB.Stream (see ExchangeStore.cs): an open, read-only stream over a message's
// bytes.
using System;

namespace ADODB
{
	public class Stream
	{
		private byte[] data;
		private int position;

		internal Stream(byte[] data)
		{
			this.data = data;
		}

		public StreamTypeEnum Type { get; set; } = StreamTypeEnum.adTypeText;

		public ObjectStateEnum State
		{
			get { return data != null ? ObjectStateEnum.adStateOpen : ObjectStateEnum.adStateClosed; }
		}

		public int Size
		{
			get { return Open().Length; }
		}

		public int Position
		{
			get
			{
				Open();
				return position;
			}
			set
			{
				if (value < 0 || value > Open().Length)
					throw new ArgumentOutOfRangeException("value");
				position = value;
			}
		}

		public bool EOS
		{
			get { return position >= Open().Length; }
		}

		/// <summary>
		/// Up to NumBytes bytes from the current position (all the rest for -1); an empty array at
		/// the end.
		/// </summary>
		public object Read(int NumBytes)
		{
			byte[] bytes = Open();
			int count = NumBytes < 0 ? bytes.Length - position : Math.Min(NumBytes, bytes.Length - position);
			byte[] result = new byte[count];
			Array.Copy(bytes, position, result, 0, count);
			position += count;
			return result;
		}

		public void Close()
		{
			Open();
			data = null;
		}

		private byte[] Open()
		{
			if (data == null)
				ExchangeStore.Closed("stream");
			return data;
		}
	}
}
