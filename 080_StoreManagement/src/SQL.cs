using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// One block of SQL text of a schema file, usually a CDATA section run as one CommandType.Text command.
    /// </summary>
    [Serializable]
    public class SQL
    {
        private string data;

        [XmlText]
        public string Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
