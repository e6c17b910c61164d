using System;
using System.Collections.Generic;
using System.Reflection;
using Store.Dal.Elements;

namespace Store.Management
{
    /// <summary>
    /// Reaches Store.Core's EmailMessageRetrieval (CreateInstance, ListAllFolders) by name, so that
    /// Store.Management does not reference Store.Core, which itself references Store.Management
    /// (SchemaDetails) and BradaTro.Store.Management: the reference cycle of DESIGN.md 3.
    /// </summary>
    public class CoreFolderLister
    {
        private const string RETRIEVAL_TYPE = "Store.Core.EmailMessageRetrieval, Store.Core";

        private object retrieval;
        private MethodInfo listAllFolders;

        private CoreFolderLister(object retrieval, MethodInfo listAllFolders)
        {
            this.retrieval = retrieval;
            this.listAllFolders = listAllFolders;
        }

        /// <summary>
        /// Returns a lister over Store.Core's EmailMessageRetrieval instance. Throws
        /// TypeLoadException when Store.Core cannot be loaded.
        /// </summary>
        public static CoreFolderLister CreateInstance()
        {
            Type type = Type.GetType(RETRIEVAL_TYPE, true);
            object instance = type.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null).Invoke(null, null);
            return new CoreFolderLister(instance, type.GetMethod("ListAllFolders", new Type[] { typeof(string) }));
        }

        /// <summary>
        /// The folders of the user as the mail store lists them now.
        /// </summary>
        public List<Folder> ListAllFolders(string userGuid)
        {
            try
            {
                return (List<Folder>)listAllFolders.Invoke(retrieval, new object[] { userGuid });
            }
            catch (TargetInvocationException tie)
            {
                throw tie.InnerException;
            }
        }
    }
}
