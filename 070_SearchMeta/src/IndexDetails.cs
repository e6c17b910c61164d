using System;

using BradaTro.CS;

using Search.Meta.Engine;

namespace Search.Meta
{
    /// <summary>
    /// Defines the information necessary to aquire a configured meta store engine.
    /// </summary>
    [Serializable]
    public sealed class IndexDetails
    {   
        private Guid indexGuid;
        private string[] indexPaths;

        private string metaStoreFileName;
        private string metaEngineXmlElement;
        
        private MetaDbEngine metaEngineType;
        private EngineConfiguration metaEngineConfig;

        /// <summary>
        /// Indexpaths being handled by this index.
        /// </summary>
        internal string[] IndexPaths
        {
            get
            {
                return indexPaths;
            }
        }
        /// <summary>
        /// Gets the absolute file path for this index meta store.
        /// </summary>
        internal string MetaStore
        {
            get
            {
                return metaStoreFileName;
            }
        }
        /// <summary>
        /// Gets the engine type for this index to use.
        /// </summary>
        internal MetaDbEngine MetaEngineType
        {
            get
            {
                return metaEngineType;
            }
        }
        /// <summary>
        /// Gets the configured backend meta store engine 
        /// </summary>
        internal EngineConfiguration MetaEngineConfiguration
        {
            // Created lazily on first access and then cached. Without XML it defaults to a SQL
            // Server file configuration pointing at MetaStore.
            get
            {
                if (metaEngineConfig == null)
                {
                    if (string.IsNullOrEmpty(metaEngineXmlElement))
                    {
                        metaEngineConfig = new EngineConfiguration(indexGuid, string.Empty, false, Authentication.SqlServer, MetaStore);
                    }
                    else
                    {
                        // Malformed XML raises a MetaException from this getter, and nothing is
                        // cached, so the next access tries again.
                        metaEngineConfig = EngineConfiguration.Parse(indexGuid, metaEngineXmlElement);
                    }
                }

                return metaEngineConfig;
            }
        }

        public IndexDetails(MetaDbEngine engineType, Guid indexGuid, string[] indexPaths, string metaStoreFileName, string engineConfig)
        {
            Init(engineType, indexGuid, indexPaths, metaStoreFileName, engineConfig);
        }

        private void Init(MetaDbEngine engineType, Guid indexGuid, string[] indexPaths, string metaStoreFileName, string engineConfig)
        {            
            this.indexGuid = indexGuid;
            this.indexPaths = indexPaths;
            this.metaStoreFileName = metaStoreFileName;

            metaEngineType = engineType;

            metaEngineXmlElement = engineConfig;
        }

        public override string ToString()
        {
            // Assumes IndexPaths has at least one entry; an empty array throws here. This also
            // forces the configuration to be built.
            return string.Format("Index - guid:[{0}], path:[{1}], meta store:[{2}]", MetaEngineConfiguration.StoreGuid.ToString(), IndexPaths[0], MetaStore);
        }
    }
}
