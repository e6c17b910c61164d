using System.Xml.Serialization;

namespace MA2Export.Classes
{
    /// <summary>
    /// The wizard's last answers; the password is never kept.
    /// </summary>
    [XmlRoot("MA2ExportSettings")]
    public class MA2ExportSettings
    {
        [XmlElement("MA2_SQLCredentials")]
        public bool ma2sqlCredentials;

        [XmlElement("MA2_SQL_Server")]
        public string ma2server = @"(local)";

        [XmlElement("MA2_SQL_UserID")]
        public string ma2user = "";

        [XmlElement("MA2DB")]
        public string ma2db = "";

        [XmlElement("SPF")]
        public string spf = "";
    }
}
