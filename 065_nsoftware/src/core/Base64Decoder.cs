/*
 * Decodes Base64 text into bytes as a streaming writer that wraps another output writer. Each
 * input byte, whether given through bc or bd, is looked up in a static table indexed by its value,
 * and each non-negative result is collected into a four-value atom. When four values are held,
 * DecodeAtom writes one to three bytes to the wrapped output and empties the atom. Calling be
 * flushes and then passes the end signal on to the output. Input bytes of 128 or more, or whose
 * entry is -1, are skipped without breaking the current atom.
 */
namespace nsoftware.core {
	/// <summary>
	/// transforms from base64 into binary output.
	/// </summary>
	partial class Base64Decoder : j2cs.ips62c31a
	{
		/// <summary>
		/// Values for the encoding.
		/// </summary>
		private static sbyte[] decodeTable;
		/// <summary>
		/// Cached table length, used by bd as the bounds check before the table is indexed.
		/// </summary>
		private static int decodeTableLength;

		/// <summary>
		/// Receives the decoded bytes.
		/// </summary>
		private j2cs.ips62c31a output;

		/// <summary>
		/// The values of the atom currently being collected.
		/// </summary>
		private sbyte[] atom;

		/// <summary>
		/// The number of values collected for the current atom.
		/// </summary>
		private int atomLength;

        /// <summary>
        /// Each assignment advances i by one, so the position of an assignment in this sequence is
        /// the input byte value it maps. An entry of -1 means the byte is ignored.
        /// </summary>
        static Base64Decoder() {
            decodeTable = new sbyte[128];
            decodeTableLength = decodeTable.Length;
            // Initialize for default (non-URL) conversion charset.
            int i = 0;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = 62; // 43   0053
            decodeTable[i++] =  -1;
            decodeTable[i++] =  -1;
            decodeTable[i++] =  -1;
            decodeTable[i++] = 63; // 47   0057
            decodeTable[i++] = 52; // 48   0060
            decodeTable[i++] = 53; // 49   0061
            decodeTable[i++] = 54; // 50   0062
            decodeTable[i++] = 55; // 51   0063
            decodeTable[i++] = 56; // 52   0064
            decodeTable[i++] = 57; // 53   0065
            decodeTable[i++] = 58; // 54   0066
            decodeTable[i++] = 59; // 55   0067
            decodeTable[i++] = 60; // 56   0070
            decodeTable[i++] = 61; // 57   0071
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            // 99 lies outside the 0..63 range of data values, so DecodeAtom can test atom[2] and
            // atom[3] against it to detect padding.
            decodeTable[i++] = 99; // Pad character   0075
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] =  0; // 65   0101
            decodeTable[i++] =  1; // 66   0102
            decodeTable[i++] =  2; // 67   0103
            decodeTable[i++] =  3; // 68   0104
            decodeTable[i++] =  4; // 69   0105
            decodeTable[i++] =  5; // 70   0106
            decodeTable[i++] =  6; // 71   0107
            decodeTable[i++] =  7; // 72   0110
            decodeTable[i++] =  8; // 73   0111
            decodeTable[i++] =  9; // 74   0112
            decodeTable[i++] = 10; // 75   0113
            decodeTable[i++] = 11; // 76   0114
            decodeTable[i++] = 12; // 77   0115
            decodeTable[i++] = 13; // 78   0116
            decodeTable[i++] = 14; // 79   0117
            decodeTable[i++] = 15; // 80   0120
            decodeTable[i++] = 16; // 81   0121
            decodeTable[i++] = 17; // 82   0122
            decodeTable[i++] = 18; // 83   0123
            decodeTable[i++] = 19; // 84   0124
            decodeTable[i++] = 20; // 85   0125
            decodeTable[i++] = 21; // 86   0126
            decodeTable[i++] = 22; // 87   0127
            decodeTable[i++] = 23; // 88   0130
            decodeTable[i++] = 24; // 89   0131
            decodeTable[i++] = 25; // 90   0132
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = -1;
            decodeTable[i++] = 26; // 97   0141
            decodeTable[i++] = 27; // 98   0142
            decodeTable[i++] = 28; // 99   0143
            decodeTable[i++] = 29; //100   0144
            decodeTable[i++] = 30; //101   0145
            decodeTable[i++] = 31; //102   0146
            decodeTable[i++] = 32; //103   0147
            decodeTable[i++] = 33; //104   0150
            decodeTable[i++] = 34; //105   0151
            decodeTable[i++] = 35; //106   0152
            decodeTable[i++] = 36; //107   0153
            decodeTable[i++] = 37; //108   0154
            decodeTable[i++] = 38; //109   0155
            decodeTable[i++] = 39; //110   0156
            decodeTable[i++] = 40; //111   0157
            decodeTable[i++] = 41; //112   0160
            decodeTable[i++] = 42; //113   0161
            decodeTable[i++] = 43; //114   0162
            decodeTable[i++] = 44; //115   0163
            decodeTable[i++] = 45; //116   0164
            decodeTable[i++] = 46; //117   0165
            decodeTable[i++] = 47; //118   0166
            decodeTable[i++] = 48; //119   0167
            decodeTable[i++] = 49; //120   0170
            decodeTable[i++] = 50; //121   0171
            decodeTable[i++] = 51; //122   0172
        }
		/// <summary>
		/// Writes the data.
		/// </summary>
		public override void bc(byte[] data, int offset, int length)
		{
			// The end bound offset + length is exclusive; each byte in the range goes through bd
			// one at a time.
			for (int i = offset; i < offset + length; i++)
				this.bd(data[i]);
		}

		/// <summary>
		/// Writes a single byte.
		/// </summary>
		public override void bd(int value)
		{
			// The length test runs first, and && short-circuits, so values of 128 or more never
			// index the table.
			if (value < decodeTableLength && decodeTable[value] >= 0)
			{
				atom[atomLength++] = decodeTable[value];
			}
			// Called after every byte, including skipped ones. DecodeAtom returns at once until
			// four values have been collected.
			DecodeAtom();
		}

		/// <summary>
		/// Signals end of bytes to write.
		/// </summary>
		public override void be()
		{
			// If fewer than four values are pending, DecodeAtom returns without writing. For
			// example, three leftover values produce no output.
			DecodeAtom();
			// The end signal is forwarded only after the last complete atom has been written.
			output.be();
		}


		/// <summary>
		/// Decodes the atom in the buffer once it is complete.
		/// </summary>
		private void DecodeAtom()
		{
			if (atomLength < 4)
				return;
			int byteCount;
			// A padding value in slot 3 alone yields 2 bytes, and in slots 2 and 3 yields 1 byte.
			// For example, atom [19,22,99,99] gives byteCount 1.
			if (atom[3] == 99)
			{
				if (atom[2] == 99)
				{
					byteCount = 1;
				}
				else
				{
					byteCount = 2;
				}
			}
			else
			{
				byteCount = 3;
			}
			switch (byteCount)
			{
				case 3:
					// Four 6-bit values are packed into three bytes. For example, with atom
					// [19,22,5,46]: (19<<2 | 22>>4) = 76|1 = 77, (22<<4 | 5>>2) = 352|1 = 353 &
					// 0xff = 97, and (5<<6 | 46) = 320|46 = 366 & 0xff = 110. The mask drops the
					// bits shifted above the low 8.
					output.bd((atom[0] << 2 | atom[1] >> 4) & 0xff);
					output.bd((atom[1] << 4 | atom[2] >> 2) & 0xff);
					output.bd((atom[2] << 6 | (byte) atom[3]) & 0xff);
					break;

				case 2:
					output.bd((atom[0] << 2 | atom[1] >> 4) & 0xff);
					output.bd((atom[1] << 4 | atom[2] >> 2) & 0xff);
					break;

				case 1:
					output.bd((atom[0] << 2 | atom[1] >> 4) & 0xff);
					break;
			}
			// Resetting the count lets the next collected value start a new atom at slot 0.
			atomLength = 0;
		}
	}
}
