using System;
using System.Xml.Serialization;

namespace Store.Maintenance
{
    #region MsgSettings

    /// <summary>
    /// Class to hold settings for message maintenance - contains a collection of DalFactories.
    /// </summary>
    [Serializable, XmlRoot("MessageMaintenanceSettings")]
    public class MsgSettings
    {
        private int uploadBatchSize;
        private int commandTimeout;
        private DalFactory[] factories;

        /// <summary>
        /// Get/Set the CommandTimeout value for sql commands.
        /// </summary>
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        /// <summary>
        /// Get/Set the UploadBatchSize value.
        /// </summary>
        public int UploadBatchSize
        {
            get { return uploadBatchSize; }
            set { uploadBatchSize = value; }
        }
 
        /// <summary>
        /// Get/Set the array of DalFactories.
        /// </summary>
        [XmlArray("DalFactories")]
        public DalFactory[] DalFactories
        {
            get { return factories; }
            set { factories = value; }
        }

        /// <summary>
        /// Defaults to a 120 timeout and an empty factory list. If the file contains no
        /// DalFactories element, this empty array is kept; UploadBatchSize defaults to 0.
        /// </summary>
        public MsgSettings()
        {
            commandTimeout = 120;
            factories = new DalFactory[0];
        }
    }
    #endregion

    #region DalFactory

    /// <summary>
    /// DalFactory definition, used for creation of MsgDal objects.
    /// </summary>
    [Serializable]
    public class DalFactory
    {
        private string type;
        private string assemblyName;
        private string objectName;

        /// <summary>
        /// The type of the database.
        /// </summary>
        [XmlAttribute("Type")]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Name of the assembly that contains the specified factory.
        /// </summary>
        [XmlElement("AssemblyName")]
        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }

        /// <summary>
        /// Name of the factory object.
        /// </summary>
        [XmlElement("ObjectName")]
        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// XmlSerializer needs this constructor; the empty strings stand in for any elements
        /// missing from the file.
        /// </summary>
        public DalFactory()
        {
            type = string.Empty;
            assemblyName = string.Empty;
            objectName = string.Empty;
        }

        /// <summary>
        /// Arguments are stored as given, with no null or empty checks.
        /// </summary>
        public DalFactory(string type, string assemblyName, string objectName)
        {
            this.type = type;
            this.assemblyName = assemblyName;
            this.objectName = objectName;
        }
    }
    #endregion
}
