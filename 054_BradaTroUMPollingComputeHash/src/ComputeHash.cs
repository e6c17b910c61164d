/*
 * Builds a SHA-256 fingerprint of an email message from a chosen set of its fields, with that
 * choice kept in an XML settings file. Init must run first: it creates the hash algorithm and
 * loads the settings, writing a default file when none exists, then rejects settings with fewer
 * than three fields. ComputeHashB joins the chosen fields in a fixed order, lowercases them unless
 * case-sensitive, and hashes the UTF-8 bytes. ComputeHashS renders that hash as hex. Trace output
 * goes under a category shared by all instances.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BradaTro.UMPolling.ComputeHash
{
    [Serializable]
    public class ComputeHashSettings
    {
        /// <summary>
        /// The defaults enable four fields (message id, sent time, subject, sender), so they pass
        /// Check. A null StartingCharSubject means the whole subject is used.
        /// </summary>
        public ComputeHashSettings()
        {
            ADD_message_id = true;
            ADD_recv_dt = false;
            ADD_sent_dt = true;
            ADD_subject = true;
            ADD_sender = true;
            CaseSensitive = false;
            StartingCharSubject = '\0';
        }

        public const string SettingsFilename = "CHSettings.xml";
        public bool ADD_message_id;
        public bool ADD_sent_dt;
        public bool ADD_recv_dt;
        public bool ADD_subject;
        public bool ADD_sender;
        public bool CaseSensitive;
        public char StartingCharSubject;


        public static void Save(string filename, ComputeHashSettings umpchsettings)
        {

            XmlSerializer serializer = new XmlSerializer(typeof(ComputeHashSettings));
            StreamWriter sw = new StreamWriter(filename);
            serializer.Serialize(sw, umpchsettings);
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Failures that surface as SerializationException or InvalidOperationException fall back
        /// to defaults instead of propagating. A missing file still throws from the FileStream
        /// constructor.
        /// </summary>
        public static void Load(string filename, out ComputeHashSettings umpchsettings)
        {
            using (Stream reader = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ComputeHashSettings));
                    umpchsettings = (ComputeHashSettings)serializer.Deserialize(reader);
                }
                catch (SerializationException)
                {
                    umpchsettings = new ComputeHashSettings();
                }
                catch (InvalidOperationException)
                {
                    umpchsettings = new ComputeHashSettings();
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Counts the enabled fields and throws ApplicationException below three. It returns true
        /// otherwise and never returns false.
        /// </summary>
        public bool Check()
        {
            int i = 0;

            if (ADD_message_id)
                i++;
            if (ADD_recv_dt)
                i++;
            if (ADD_sent_dt)
                i++;
            if (ADD_subject)
                i++;
            if (ADD_sender)
                i++;

            if (i < 3)
                throw new System.ApplicationException("Less than 3 criteria for hash");

            return true;
        }
    }

    public class ComputeHash
    {
        private ComputeHashSettings chashSettings;
        private SHA256 hashalgo;

        /// <summary>
        /// Static, so the constructor that takes a category changes it for every instance's trace
        /// output.
        /// </summary>
        static string _cat = "UMPoll.ComputeHash";

        public ComputeHash()
        {
        }

        public ComputeHash(string debugCategory) : this()
        {
            _cat = debugCategory;
        }

        /// <summary>
        /// ComputeHashB depends on both the algorithm and the settings set here. Always returns
        /// true; invalid settings surface as the exception from Check.
        /// </summary>
        public bool Init(string datapath)
        {
            hashalgo = new SHA256Managed();
            string settingsfile = Path.Combine(datapath, ComputeHashSettings.SettingsFilename);

            if (!File.Exists(settingsfile))
            {
                chashSettings = new ComputeHashSettings();
                ComputeHashSettings.Save(settingsfile, chashSettings);
            }
            else
                ComputeHashSettings.Load(settingsfile, out this.chashSettings);

            chashSettings.Check();
            return true;
        }
         
        /// <summary>
        /// Drops the sub-second remainder: 12,345,678 ticks become 10,000,000, since TicksPerSecond
        /// is 10,000,000. The result's Kind is Unspecified.
        /// </summary>
        public static DateTime truncateMilliSeconds(DateTime dt)
        {
            long ticks = dt.Ticks;
            ticks -= (ticks % (TimeSpan.TicksPerSecond));
            return new DateTime(ticks);
        }
        
        /// <summary>
        /// Appends sender, subject, received ticks, sent ticks and message id in that order with no
        /// separators, so changing the order or the settings changes every hash.
        /// </summary>
        public byte[] ComputeHashB(string sender_emailaddr, string subject, DateTime sent_dt, DateTime recieved_dt,  string message_id)
        {
           
            StringBuilder sb = new StringBuilder(100); 
            if (this.chashSettings.ADD_sender)
                sb.Append(sender_emailaddr);
            int startindex;
            if (this.chashSettings.ADD_subject)
            {
                if (this.chashSettings.StartingCharSubject == '\0')
                    sb.Append(subject);
                else
                {
                    // With ':' as the starting char, "Re: Hello" contributes " Hello". Everything
                    // up to and including the first such char is dropped, and a subject without it
                    // is used whole.
                    startindex = subject.IndexOf(this.chashSettings.StartingCharSubject);
                    if (startindex >= 0)
                    {
                        startindex++;
                        sb.Append(subject.Substring(startindex, subject.Length - startindex));
                    }
                    else
                        sb.Append(subject);
                }
            }
            // Times enter as raw tick counts, so a difference of one tick changes the hash unless
            // callers truncate first.
            if (this.chashSettings.ADD_recv_dt)
                sb.Append(recieved_dt.Ticks);
            if (this.chashSettings.ADD_sent_dt)
                sb.Append(sent_dt.Ticks);
            if (this.chashSettings.ADD_message_id)
                sb.Append(message_id);
            string hashstr = null;
            // Lowercasing runs after concatenation, so it applies to every part, including the
            // message id.
            if (!this.chashSettings.CaseSensitive)
                hashstr = sb.ToString().ToLowerInvariant();
            else
                hashstr = sb.ToString();
            debug(hashstr);
            byte[] bytetohash = Encoding.UTF8.GetBytes(hashstr);

            byte[] finalhash = hashalgo.ComputeHash(bytetohash);

            return finalhash;
        }

        public string ComputeHashS(string sender_emailaddr, string subject, DateTime sent_dt, DateTime recieved_dt, string message_id)
        {
            // Each of the 32 hash bytes becomes two uppercase hex digits, giving a 64-character
            // string.
            byte[] bytehash = ComputeHashB(sender_emailaddr, subject, sent_dt, recieved_dt, message_id);           
            StringBuilder sb = new StringBuilder(64);
            foreach(byte b in  bytehash)
                sb.Append(b.ToString("X2"));
            string s = sb.ToString();
            debug(s);
            return s;
        }

        private static void debug(string s)
        {
            System.Diagnostics.Trace.WriteLine(s, _cat);
        }
        private static void warning(string s)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("warning:{0}", s), _cat);
        }
        private static void error(string s)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("error:{0}", s), _cat);
        }
    }
}
