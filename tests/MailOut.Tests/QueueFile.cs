using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;

namespace MailOut.Tests
{
	/// <summary>
	/// Reads the queue files the notification services leave in the pickup folder: SMTP command
	/// lines up to DATA, then the dot-stuffed message ending in ".".
	/// </summary>
	internal static class QueueFile
	{
		/// <summary>
		/// The mail folders of App.config. Read from here, not through ConfigurationManager: under
		/// Mono the test domain's appSettings are gone once CSLocalCache has touched System.Web.
		/// </summary>
		public static string Folder(string key)
		{
			switch (key)
			{
				case "SMTPPickupFolder": return Path.GetFullPath("mailout/Pickup");
				case "SMTPQueueFolder": return Path.GetFullPath("mailout/Queue");
				case "SMTPRetryFolder": return Path.GetFullPath("mailout/Retry");
			}
			throw new ArgumentException(key);
		}

		public static string PickupFolder
		{
			get { return Folder("SMTPPickupFolder"); }
		}

		public static void ClearPickup()
		{
			Directory.CreateDirectory(PickupFolder);
			foreach (string file in Directory.GetFiles(PickupFolder))
				File.Delete(file);
		}

		public static string Single()
		{
			string[] files = Directory.GetFiles(PickupFolder);
			Xunit.Assert.Single(files);
			return files[0];
		}

		/// <summary>Splits a queue file into its command lines and the message data after DATA.</summary>
		public static List<string> Parse(string path, out string data)
		{
			string text = Encoding.ASCII.GetString(File.ReadAllBytes(path));
			List<string> commands = new List<string>();
			int pos = 0;
			while (true)
			{
				int end = text.IndexOf("\r\n", pos, StringComparison.Ordinal);
				string line = text.Substring(pos, end - pos);
				commands.Add(line);
				pos = end + 2;
				if (line == "DATA")
					break;
			}
			data = text.Substring(pos);
			return commands;
		}

		/// <summary>The message the SMTP server gets from the data: closing "." off, dots unstuffed.</summary>
		public static MimeMessage Message(string data)
		{
			Xunit.Assert.EndsWith("\r\n.\r\n", data);
			string body = data.Substring(0, data.Length - 3);
			StringBuilder sb = new StringBuilder();
			foreach (string line in body.Split(new[] { "\r\n" }, StringSplitOptions.None))
				sb.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
			return MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(sb.ToString())));
		}
	}
}
