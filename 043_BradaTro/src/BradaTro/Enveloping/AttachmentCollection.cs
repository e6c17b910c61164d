using System;
using LANDETRO.MimeCOM;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Lists the attachments of a message: every part that is not a multipart and not one of
	/// the two body parts <see cref="BodyExtractor"/> finds (the first text/plain and the first
	/// text/html part that are not attachments). Attached messages (message/rfc822) are one part
	/// each; inline parts referred to from the HTML body (Content-ID) count as attachments.
	/// </summary>
	public static class AttachmentCollection
	{
		public static IMimeEntityCollection GetAttachments(IMimeMessage msg)
		{
			MimeEntityCollection result = new MimeEntityCollection();
			bool textSeen = false;
			bool htmlSeen = false;
			Collect((IMimeEntity)msg, result, ref textSeen, ref htmlSeen);
			return result;
		}

		private static void Collect(IMimeEntity entity, MimeEntityCollection result, ref bool textSeen, ref bool htmlSeen)
		{
			string type = entity.ContentType;
			if (type.StartsWith("multipart/"))
			{
				IMimeEntityCollection children = entity.Children;
				for (int i = 0; i < children.Length; i++)
				{
					Collect(children[i], result, ref textSeen, ref htmlSeen);
				}
				return;
			}

			// The same walk as BodyExtractor.FindPart: the first inline text/plain and the first
			// inline text/html part are the bodies.
			if (entity.ContentDisposition != "attachment")
			{
				if (type == "text/plain" && !textSeen)
				{
					textSeen = true;
					return;
				}
				if (type == "text/html" && !htmlSeen)
				{
					htmlSeen = true;
					return;
				}
			}

			result.Add(entity);
		}
	}
}
