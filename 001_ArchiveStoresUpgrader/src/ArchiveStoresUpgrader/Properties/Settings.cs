/*
 * Provides one shared application settings object, built once in a static field and wrapped by
 * ApplicationSettingsBase.Synchronized so that access from several threads is serialized.
 */
namespace ArchiveStoresUpgrader.Properties {
    using System.Configuration;
    
    
    /// <summary>
    /// Settings class
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Every call returns that same synchronized instance, so settings changed through Default
        /// are seen by all other callers of Default.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        /// <summary>
        /// Settings constructor
        /// </summary>
        public Settings() {
        }
        /// <summary>
        /// Settings object
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    }
}
