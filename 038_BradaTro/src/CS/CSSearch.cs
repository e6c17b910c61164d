/*
 * Serializable search settings: a list of per-database index entries, an indexing scheduler setup
 * and word-breaker defaults, plus the ActiveDatabase record. The CSSearch copy constructor copies
 * the index list and memberwise-clones the scheduler and word-breaker objects, so those two become
 * independent while IndexData entries stay shared. SchedulerConf keeps method, interval and daily
 * time consistent through SetImmediate, SetInterval and SetDaily, and CalculateIntervalInMS turns
 * them into a delay until the next run. Lazy getters recreate the scheduler and word-breaker
 * objects if deserialization or a setter left them null.
 */
using System;
using System.Collections.Generic;

namespace BradaTro.CS
{
    [Serializable]
    public class CSSearch
    {
        List<IndexData> dbData;
        private SchedulerConf schedulerConfiguration;
        private WordBreakerSettings wordBreakerSettings;
        public CSSearch()
        {
            this.dbData = new List<IndexData>();
            schedulerConfiguration = new SchedulerConf();
            wordBreakerSettings = new WordBreakerSettings();
        }
        public CSSearch(CSSearch source)
        {
            // The new list holds the same IndexData objects as the source; only the list itself is
            // new.
            this.dbData = new List<IndexData>(source.DBData);
            schedulerConfiguration = source.SchedulerConfiguration.Clone();
            wordBreakerSettings = source.wordBreakerSettings.Clone();
        }

        /// <summary>
        /// Get-only list: XmlSerializer fills it by adding items to the list created in the
        /// constructor, inside an Indexes element.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Indexes")]
        public List<IndexData> DBData
        {
            get { return this.dbData; }
        }

        public SchedulerConf SchedulerConfiguration
        {
            get 
            {
                if (schedulerConfiguration == null)
                {
                    schedulerConfiguration = new SchedulerConf();
                }
                return schedulerConfiguration; 
            }
            set { schedulerConfiguration = value; }
        }

        public WordBreakerSettings WordBreakerSettings
        {
            get
            {
                if (wordBreakerSettings == null)
                {
                    wordBreakerSettings = new WordBreakerSettings();
                }
                return wordBreakerSettings;
            }
            set { wordBreakerSettings = value; }
        }

        /// <summary>
        /// Returns a IndexData which has desired databaseId.
        /// If not found returns null.
        /// </summary>
        public IndexData FindIndexById(string databaseId)
        {
            foreach (IndexData data in dbData)
            {
                // Matching ignores case under invariant culture rules; the first match wins if ids
                // repeat, and a null id matches an entry whose id is null.
                if (String.Equals(data.DatabaseId, databaseId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return data;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class IndexData
    {
        string dbid;
        bool active;
        string rootpath;

        [System.Xml.Serialization.XmlAttribute]
        public string DatabaseId
        {
            get { return this.dbid; }
            set { this.dbid = value; }
        }

        public string RootPath
        {
            get { return this.rootpath; }
            set { this.rootpath = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool Active
        {
            get { return this.active; }
            set { this.active = value; }

        }
    }

    [Serializable]
    public class SchedulerConf
    {
        public enum SchedulerMethod
        {
            Immediate = 0,
            Interval,
            Daily
        };
        /// <summary>
        /// The time spend in ms so that the search indexer scheduler restarts to trigger a new indexing
        /// </summary>
        public const int ImmediateInterval = 10 * 1000; // 10 secs

        SchedulerMethod method;
        int intervalInMs;
        /// <summary>
        /// The exact time to trigger the scheduler in hundreds. E,g 20 PM - 2000, 8:55 AM - 0855
        /// 0 means not toggled.
        /// </summary>
        int dailytime;

        public SchedulerConf()
        {
            method = SchedulerMethod.Immediate;
            intervalInMs = ImmediateInterval;
            dailytime = 0;
        }

        public SchedulerConf Clone()
        {
            // All fields are value types, so the memberwise copy is fully independent of the
            // source.
            return (SchedulerConf)MemberwiseClone();
        }
        public void SetImmediate()
        {
            this.method = SchedulerMethod.Immediate;
            intervalInMs = ImmediateInterval;
            dailytime = 0;
        }

        public void SetInterval(int _intervalInMs)
        {
            this.method = SchedulerMethod.Interval;
            intervalInMs = _intervalInMs;
            dailytime = 0;
        }

        /// <summary>
        /// A time in hour in 100s. For example, 8:55 AM corresponds to 0855, 8:55PM corresponds to 2055.
        /// </summary>
        public bool SetDaily(int _hourInHundreds)
        {
            // Values outside 0..2359 are rejected and the current settings stay unchanged.
            if (_hourInHundreds < 0 || _hourInHundreds > 2359)
            {
                return false;
            }
            this.method = SchedulerMethod.Daily;
            dailytime = _hourInHundreds;
            // The interval is zeroed so only dailytime drives Daily mode.
            intervalInMs = 0;
            return true;
        }

        public SchedulerMethod Method { get { return method; } set { method = value; } }
        public int IntervalInMs { get { return intervalInMs; } set { intervalInMs = value; } }
        /// <summary>
        /// The time for daily method. /100 to get hour and %100 for minute.
        /// </summary>
        public int DailyTime { get { return dailytime; } set { dailytime = value; } }

        /**
         * This function checks the current state and calculates when the next interval should take place
         **/
        public double CalculateIntervalInMS()
        {
            // Immediate and Interval both just return the stored interval, which for Immediate is
            // ImmediateInterval.
            if (method == SchedulerMethod.Immediate || method == SchedulerMethod.Interval)
                return intervalInMs;
            else //schedule is daily, find the exact time when to schedule
            {
                DateTime now = DateTime.Now;
                //first check if the time actually passed for today
                bool checkTomorrow = (now.Hour * 100 + DateTime.Now.Minute) >= dailytime;

                // The hour is dailytime / 100 and the minute dailytime % 100, with seconds at
                // zero; 2055 gives 20:55 today.
                DateTime rdest = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                    dailytime / 100, dailytime % 100, 0);
                if (checkTomorrow)
                    rdest = rdest.AddDays(1);
                TimeSpan t = rdest - DateTime.Now;

                // Milliseconds from now until the target, returned as a double.
                return t.TotalMilliseconds;
            }
        }
    }

    
	/// <summary>
	/// contains wait settings that are used when creating a wordbreaker
	/// </summary>
	    [Serializable]
    public class WordBreakerSettings 
    {
        private bool autoWBEnabled;
        private int localeID;
        private int maxTokenSize;

        public bool EnableAutoWordBreaker { get { return this.autoWBEnabled; } set { this.autoWBEnabled = value; } }
        public int LocaleID { get { return this.localeID; } set { this.localeID = value; } }
        public int MaxTokenSize { get { return this.maxTokenSize; } set { this.maxTokenSize = value; } }

        /// <summary>
        /// Defaults used for new settings and by the lazy getter in CSSearch: auto word breaking
        /// on, locale 1033 and a token size of 20.
        /// </summary>
        public WordBreakerSettings()
        {
            this.autoWBEnabled = true;
            this.localeID = 1033;
            this.maxTokenSize = 20;
        }
        public WordBreakerSettings(WordBreakerSettings source)
        {
            this.autoWBEnabled = source.EnableAutoWordBreaker;
            this.localeID = source.LocaleID;
            this.maxTokenSize = source.MaxTokenSize;
        }

        /// <summary>
        /// All fields are value types, so the memberwise copy is fully independent.
        /// </summary>
        public WordBreakerSettings Clone()
        {
            return (WordBreakerSettings)MemberwiseClone();
        }
    }

    [Serializable]
    public class ActiveDatabase
    {
        private MessageType messageType;
        private string databaseGuid;

		[System.Xml.Serialization.XmlAttribute("Type")]
		public MessageType MessageType
		{
			get { return this.messageType; }
			set { this.messageType = value; }
		}

		[System.Xml.Serialization.XmlAttribute("Guid")]
		public string DatabaseGuid
		{
			get { return this.databaseGuid; }
			set { this.databaseGuid = value; }
		}

		/// <summary>
		/// The Guid starts as an empty string rather than null, so XmlSerializer still writes the
		/// Guid attribute on save.
		/// </summary>
		public ActiveDatabase()
		{
            messageType = MessageType.Eml;
			databaseGuid = string.Empty;
		}
	}
}
