using System;
using System.Security.Cryptography;

namespace BradaTro.Utilities
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF) as a HashAlgorithm. The 4-byte hash is the CRC value most significant byte
    /// first, so "123456789" gives CB F4 39 26.
    /// </summary>
    public class Crc32Managed : HashAlgorithm
    {
        private const uint Polynomial = 0xEDB88320;
        private static readonly uint[] table = CreateTable();

        private uint crc;

        public Crc32Managed()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            uint value = crc;
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                value = table[(value ^ array[i]) & 0xFF] ^ (value >> 8);
            }
            crc = value;
        }

        protected override byte[] HashFinal()
        {
            uint value = ~crc;
            byte[] hash = new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            HashValue = hash;
            return hash;
        }

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? Polynomial ^ (c >> 1) : c >> 1;
                }
                result[n] = c;
            }
            return result;
        }
    }
}
