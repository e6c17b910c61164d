using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Swap schedule of the database pool: every Month months from StartDate at StartTime.
    /// Month 0 means no schedule.
    /// </summary>
    [Serializable]
    public class PoolSchedule
    {
        int month;
        string startDate = string.Empty;
        string startTime = "00:00";

        public PoolSchedule()
        {
        }

        public PoolSchedule(PoolSchedule source)
        {
            month = source.month;
            startDate = source.startDate;
            startTime = source.startTime;
        }

        [XmlAttribute]
        public int Month
        {
            get { return month; }
            set { month = value; }
        }

        [XmlAttribute]
        public string StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        [XmlAttribute]
        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
    }
}
