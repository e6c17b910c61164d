using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Search.Common
{
	/// <summary>
	/// The list of messages of one index that failed to be indexed, stored as failedMessages.xml
	/// in the index root folder. A message is listed once however often it fails.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "failedmessages", Namespace = "")]
	public class FailedMessages
	{
		/// <summary>
		/// The file name used when Load or Save is given the index root folder instead of a file.
		/// </summary>
		public const string FileName = "failedMessages.xml";

		private List<FailedMessage> messages = new List<FailedMessage>();

		public FailedMessages()
		{
		}

		[XmlElement(ElementName = "message")]
		public FailedMessage[] Messages
		{
			get { return messages.ToArray(); }
			set { messages = value == null ? new List<FailedMessage>() : new List<FailedMessage>(value); }
		}

		/// <summary>
		/// Adds a message unless a message with the same id is already listed.
		/// </summary>
		public void AddFailedMessage(FailedMessage message)
		{
			if (message == null)
			{
				return;
			}
			foreach (FailedMessage m in messages)
			{
				if (m.MessageId == message.MessageId)
				{
					return;
				}
			}
			messages.Add(message);
		}

		/// <summary>
		/// Empties the list, once its messages have been handed back to the indexer; those that fail
		/// again are added again.
		/// </summary>
		public void RemoveFailedMessages()
		{
			messages.Clear();
		}

		/// <summary>
		/// Reads the list from a file, or from failedMessages.xml when path is a folder. A missing
		/// file throws FileNotFoundException.
		/// </summary>
		public static FailedMessages Load(string path)
		{
			string file = ResolvePath(path);
			XmlSerializer serializer = new XmlSerializer(typeof(FailedMessages));
			using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return (FailedMessages)serializer.Deserialize(stream);
			}
		}

		/// <summary>
		/// Writes the list to a file, or to failedMessages.xml when path is a folder, replacing the
		/// file through a temporary one so a crash never leaves half a file.
		/// </summary>
		public static void Save(string path, FailedMessages messages)
		{
			string file = ResolvePath(path);
			string temp = file + ".tmp";
			XmlSerializer serializer = new XmlSerializer(typeof(FailedMessages));
			using (FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
			{
				serializer.Serialize(stream, messages ?? new FailedMessages());
			}
			if (File.Exists(file))
			{
				File.Delete(file);
			}
			File.Move(temp, file);
		}

		private static string ResolvePath(string path)
		{
			if (Directory.Exists(path))
			{
				return Path.Combine(path, FileName);
			}
			return path;
		}
	}
}
