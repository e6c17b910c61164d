using System.Text;
using BradaTro.Utilities;
using Xunit;

namespace StoreDal.Tests
{
    public class Crc32ManagedTests
    {
        [Fact]
        public void CheckValueOfTheStandardTestString()
        {
            byte[] hash = new Crc32Managed().ComputeHash(Encoding.ASCII.GetBytes("123456789"));
            Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, hash);
        }

        [Fact]
        public void InstanceCanBeReusedBetweenHashes()
        {
            Crc32Managed crc = new Crc32Managed();
            byte[] first = crc.ComputeHash(Encoding.ASCII.GetBytes("abc"));
            byte[] second = crc.ComputeHash(Encoding.ASCII.GetBytes("abc"));
            Assert.Equal(first, second);
            Assert.Equal(new byte[] { 0x35, 0x24, 0x41, 0xC2 }, first);
        }
    }
}
