/*
 * Holds one message's subject, sender, recipients, timestamp, size and optional link as a record
 * that XmlSerializer can write and read. The parameterless constructor lets the serializer create
 * instances, and each public get/set property maps to a child element.
 */
namespace BradaTroBulkExport
{
	using System;
	using System.Xml.Serialization;

    public class Email
	{
		private string subject;
		private string sender;
		private string recipients;
		private DateTime date_Time;
		private string size;
		private string url;

		public Email(){}
		
		public Email(string Subject, string Sender, string Recipients, DateTime Date_Time, string Size, string URL){
			subject = Subject;
			sender = Sender;
			recipients = Recipients;
			date_Time = Date_Time;
			size = Size;
			url = URL;
		}

        /// <summary>
        /// Sets the link to an empty string rather than null, so a serialized record still gets an
        /// empty Url element.
        /// </summary>
        public Email(string Subject, string Sender, string Recipients, DateTime Date_Time, string Size)
        {
            subject = Subject;
            sender = Sender;
            recipients = Recipients;
            date_Time = Date_Time;
            size = Size;
            url = "";
        }

		[XmlElement("Subject")]
		public string Subject{
			get{
				return subject;
			}
			set{
				subject = value;
			}
		}
		
		[XmlElement("Sender")]
		public string Sender{
			get{
				return sender;
			}
			set{
				sender = value;
			}
		}

		[XmlElement("Recipients")]
		public string Recipients{
			get{
				return recipients;
			}
			set{
				recipients = value;
			}
		}
		
		/// <summary>
		/// Serialized under the element name Date, not the property name.
		/// </summary>
		[XmlElement("Date")]
		public DateTime Date_Time{
			get{
				return date_Time;
			}
			set{
				date_Time = value;
			}
		}

		[XmlElement("Size")]
		public string Size{
			get{
				return size;
			}
			set{
				size = value;
			}
		}
		
		[XmlElement("Url")]
		public string EmailUrl{
			get{
				return url;
			}
			set{
				url = value;
			}
		}
	};
}
