/*
 * Turns a string into a token by computing a Triple DES MAC over its UTF-16 little-endian bytes,
 * using the key given at construction, and packing the 8-byte result into a long.
 */
using System.Security.Cryptography;
using System.Text;

namespace BradaTro.Ada.Security;

public class AdaHashProvider
{
    private MACTripleDES mac3des;

    public AdaHashProvider(byte[] key)
    {
        this.mac3des = new MACTripleDES((byte[])key);
    }

    public AdaToken GenerateToken(string source)
    {
        AdaToken output = this.Generate8bHash(source);

        return output;
    }

    private long Generate8bHash(string source)
    {
        var converter = new UnicodeEncoding();
        var bytes = converter.GetBytes(source);

        byte[] hashData = mac3des.ComputeHash(bytes);

        long hashValue = 0;

        for (int i = 0; i < hashData.Length; ++i)
        {
            // Byte i fills bits 8i to 8i+7: bytes 01 02 00 00 00 00 00 00 give 0x0201, or 513, and
            // a last byte of 0x80 or above makes the value negative.
            hashValue += ((long)hashData[i] << (i * 8));
        }

        return hashValue;
    }
}
