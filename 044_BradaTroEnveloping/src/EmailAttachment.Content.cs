using System;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// MIME identification of the attachment, used to resolve references from an HTML body.
	/// </summary>
	public partial class EmailAttachment
	{
		private string contentLocation;
		private string contentId;

		/// <summary>
		/// Value of the Content-Location header of the attachment part; null when absent.
		/// </summary>
		public string ContentLocation
		{
			get
			{
				return contentLocation;
			}
			set
			{
				contentLocation = value;
			}
		}
		/// <summary>
		/// Value of the Content-ID header of the attachment part (as written, with angle brackets);
		/// null when absent.
		/// </summary>
		public string ContentId
		{
			get
			{
				return contentId;
			}
			set
			{
				contentId = value;
			}
		}
	}
}
