using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LANDETRO.Common
{
    /// <summary>
    /// Base of every product exception. A subclass sets strLocalizedID ("ERROR.&lt;prefix&gt;.&lt;code&gt;"),
    /// under which the text is looked up in the assembly's error resources, and iEventID, the
    /// event log id of the error.
    /// </summary>
    [Serializable]
    public class LocalizedException : Exception
    {
        private const string CATEGORY = "LocalizedException";

        /// <summary>
        /// The name of the error table that each assembly may carry as an embedded resource.
        /// </summary>
        private const string ERRORS_TABLE = "Errors";

        protected string strLocalizedID = "";
        protected int iEventID = 0;

        public LocalizedException() : base()
        {
        }

        public LocalizedException(string message) : base(message)
        {
        }

        public LocalizedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected LocalizedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            strLocalizedID = info.GetString("strLocalizedID");
            iEventID = info.GetInt32("iEventID");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("strLocalizedID", strLocalizedID);
            info.AddValue("iEventID", iEventID);
        }

        /// <summary>
        /// The event log id of the error.
        /// </summary>
        public int EventID
        {
            get { return iEventID; }
        }

        public int GetMessageEventLogID()
        {
            return iEventID;
        }

        /// <summary>
        /// The text of strLocalizedID in the current UI culture, from the "Errors" table of the
        /// exception's own assembly or of this one; the plain message when no table holds it.
        /// </summary>
        public string GetLocalizedMessage()
        {
            foreach (Assembly assembly in new Assembly[] { GetType().Assembly, typeof(LocalizedException).Assembly })
            {
                string text = Lookup(assembly, strLocalizedID);
                if (!String.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            return Message;
        }

        private static string Lookup(Assembly assembly, string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                return null;
            }
            string baseName = assembly.GetName().Name + "." + ERRORS_TABLE;
            if (assembly.GetManifestResourceInfo(baseName + ".resources") == null)
            {
                return null;
            }
            try
            {
                return new ResourceManager(baseName, assembly).GetString(id);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cannot read " + baseName + ": " + ex.Message, CATEGORY);
                return null;
            }
        }
    }
}
