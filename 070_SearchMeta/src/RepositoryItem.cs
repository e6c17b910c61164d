/*
 * Pairs a MetaEngine with the configuration it was built from and the time it was last handed out;
 * the housekeeping thread evicts entries by that time.
 */
using System;

using Search.Meta.Engine;

namespace Search.Meta
{
    internal class RepositoryItem
    {
        private MetaEngine engine;
        private DateTime lastUsed;

        private EngineConfiguration metaStoreConfig;

        public MetaEngine MetaEngine
        {
            get
            {
                // Every read of MetaEngine counts as a use, including reads made only for tracing.
                lastUsed = DateTime.Now;
                return engine;
            }
        }

        public DateTime LastUsedTime
        {
            get
            {
                return lastUsed;
            }
        }

        internal EngineConfiguration EngineConfig
        {
            get
            {
                return metaStoreConfig;
            }
        }

        public RepositoryItem(MetaEngine engine, EngineConfiguration config)
        {
            this.engine = engine;
            this.lastUsed = DateTime.Now;

            metaStoreConfig = config;
        }
    }
}
