/*
 * Groups shared strings plus an assembly and a resource manager as public mutable fields; each
 * starts null because the class assigns nothing itself.
 */
using System.Reflection;
using System.Resources;
using System.Security.Principal;

namespace Troubleshooter
{
    public class GlobalData
    {
        public System.Reflection.Assembly MyAssembly;
        /// <summary>
        /// Nothing here ties this manager to MyAssembly, so each field is set separately.
        /// </summary>
        public System.Resources.ResourceManager MyManager;
        public string ProductSpecificWelcomeMessage;
        public string ProductSpecificUploadNotes;
        public string TroubleShooterPath;
        public string SupportFolderPath;
        public string ProductPath;
        public string SuitePath;
        public string ProductRegKey;
    }
}
