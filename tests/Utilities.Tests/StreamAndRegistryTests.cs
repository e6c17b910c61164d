using System;
using System.IO;
using System.Linq;
using BradaTro.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Utilities.Tests
{
    public class StreamAndRegistryTests
    {
        [Fact]
        public void ENStreamRoundTripAndName()
        {
            using (var t = new TempTree())
            {
                byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
                string file = Path.Combine(t.Root, "x.bix");
                using (var en = new ENStream(new FileStream(file, FileMode.Create), true))
                {
                    Assert.Equal(file, en.Name);
                    en.Write(data, 0, 1000);
                    en.Write(data, 1000, 4000);
                }
                byte[] stored = File.ReadAllBytes(file);
                Assert.NotEqual(data, stored);

                // Decoding from the middle works because the key follows the position.
                using (var de = new ENStream(new FileStream(file, FileMode.Open), true))
                {
                    de.Position = 3000;
                    var buf = new byte[2000];
                    Assert.Equal(2000, de.Read(buf, 0, 2000));
                    Assert.Equal(data.Skip(3000).ToArray(), buf);
                }
                // encode=false passes bytes through.
                using (var plain = new ENStream(new MemoryStream(stored), false))
                {
                    var buf = new byte[stored.Length];
                    plain.Read(buf, 0, buf.Length);
                    Assert.Equal(stored, buf);
                    Assert.Equal("", plain.Name);
                }
            }
        }

        [Fact]
        public void RegistryRoundTripThroughIniFile()
        {
            string key = @"SOFTWARE\BradaTroUtilitiesTest_" + Guid.NewGuid().ToString("N");
            using (var t = new TempTree())
            {
                string ini = t.File("registrykey.ini", "; test\r\n[other]\r\nusekey=wrong\r\n[RegistryKey]\r\n usekey = \"" + key + "\"\r\n");
                try
                {
                    using (var reg = new LANDETRORegistry(ini, "."))
                    {
                        reg.SetIntVal(@"Web\Config", "Debug", 1);
                        reg.SetStringVal("Config", "LogDir", "/var/log/x");
                        reg.SetBinaryVal("Secure", "SecurityKey", new byte[] { 1, 2, 3 });
                    }
                    using (var reg = new LANDETRORegistry(ini))
                    {
                        Assert.Equal(1, reg.GetIntVal(@"Web\Config", "Debug"));
                        Assert.Equal("/var/log/x", reg.GetStringVal("Config", "LogDir"));
                        Assert.Equal(new byte[] { 1, 2, 3 }, reg.GetBinaryVal("Secure", "SecurityKey"));
                        Assert.Throws<ArgumentException>(() => reg.GetIntVal("Config", "Missing"));
                    }
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }

        [Fact]
        public void RegistryNeedsUseKey()
        {
            using (var t = new TempTree())
            {
                string ini = t.File("registrykey.ini", "[registrykey]\r\n");
                Assert.Throws<InvalidOperationException>(() => new LANDETRORegistry(ini));
            }
        }
    }
}
