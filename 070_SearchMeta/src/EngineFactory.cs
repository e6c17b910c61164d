/*
 * Maps an index's MetaEngineType to an engine instance: only FireBird is recognised, yielding a
 * FirebirdEngine built from the same IndexDetails, and every other type throws MetaException.
 */
using BradaTro.CS;

using Search.Meta.Engine;

namespace Search.Meta
{
    internal class EngineFactory
    {
        public static IEngine GetEngine(IndexDetails indexData)
        {
            IEngine engine = null;

            switch (indexData.MetaEngineType)
            {
                case MetaDbEngine.FireBird:
                    engine = new FirebirdEngine(indexData);
                    break;
                default:
                    throw new MetaException(Error.UnkownMetaEngine);
            }

            return engine;
        }
    }
}
