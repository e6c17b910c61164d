// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.IO;
using MimeKit;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// A MIME entity over a MimeKit <see cref="MimeEntity"/>.
	/// </summary>
	internal class MimeEntityObject : IMimeEntity
	{
		private readonly MimeEntity entity;

		public MimeEntityObject(MimeEntity entity)
		{
			this.entity = entity;
		}

		public IHeaderCollection GetHeader(string name)
		{
			return new HeaderCollection(name, entity.Headers);
		}

		public string ContentType
		{
			get { return TypeOf(entity); }
		}

		public string Charset
		{
			get { return CharsetOf(entity); }
		}

		public string FileName
		{
			get { return FileNameOf(entity); }
		}

		public string ContentDisposition
		{
			get { return DispositionOf(entity); }
		}

		public IMimeEntityCollection Children
		{
			get { return ChildrenOf(entity); }
		}

		public object GetData()
		{
			return DataOf(entity);
		}

		internal static string TypeOf(MimeEntity entity)
		{
			if (entity == null || entity.ContentType == null)
			{
				return "text/plain";
			}
			return entity.ContentType.MimeType.ToLowerInvariant();
		}

		internal static string CharsetOf(MimeEntity entity)
		{
			if (entity == null || entity.ContentType == null || entity.ContentType.Charset == null)
			{
				return string.Empty;
			}
			return entity.ContentType.Charset;
		}

		internal static string FileNameOf(MimeEntity entity)
		{
			string name = null;
			if (entity is MimePart)
			{
				name = ((MimePart)entity).FileName;
			}
			else if (entity != null)
			{
				if (entity.ContentDisposition != null)
				{
					name = entity.ContentDisposition.FileName;
				}
				if (name == null && entity.ContentType != null)
				{
					name = entity.ContentType.Name;
				}
			}
			return name ?? string.Empty;
		}

		internal static string DispositionOf(MimeEntity entity)
		{
			if (entity == null || entity.ContentDisposition == null || entity.ContentDisposition.Disposition == null)
			{
				return string.Empty;
			}
			return entity.ContentDisposition.Disposition.ToLowerInvariant();
		}

		internal static IMimeEntityCollection ChildrenOf(MimeEntity entity)
		{
			MimeEntityCollection children = new MimeEntityCollection();
			Multipart multipart = entity as Multipart;
			if (multipart != null)
			{
				foreach (MimeEntity child in multipart)
				{
					children.Add(new MimeEntityObject(child));
				}
			}
			return children;
		}

		internal static object DataOf(MimeEntity entity)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				MimePart part = entity as MimePart;
				MessagePart message = entity as MessagePart;
				if (part != null)
				{
					if (part.Content != null)
					{
						part.Content.DecodeTo(ms);
					}
				}
				else if (message != null)
				{
					if (message.Message != null)
					{
						message.Message.WriteTo(ms);
					}
				}
				else if (entity != null)
				{
					entity.WriteTo(ms, true);
				}
				return new ComStream(ms.ToArray());
			}
		}
	}
}
