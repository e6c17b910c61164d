using System;
using System.Configuration;
using System.Security.Principal;
using System.Threading;

namespace Tests.Shared
{
	/// <summary>
	/// The test runner's application domain as the components under test need it: the test's
	/// appSettings and a thread principal with the roles the components check. Linked into the
	/// test projects that use it; the test's name is the name of the assembly it is built into.
	/// </summary>
	internal static class TestDomain
	{
		private static string TestName
		{
			get { return typeof(TestDomain).Assembly.GetName().Name; }
		}

		/// <summary>
		/// In the test runner's application domain, Mono's System.Web (first touched by the
		/// configuration cache) replaces the configuration system and the test's appSettings are
		/// lost (a program's own .exe.config is not affected). System.Web is touched here first,
		/// then the settings of the test's .dll.config are put back.
		/// </summary>
		public static void KeepAppSettings()
		{
			bool hosted = System.Web.Hosting.HostingEnvironment.IsHosted;
			System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
			{
				if (ConfigurationManager.AppSettings[setting.Key] == null)
					ConfigurationManager.AppSettings.Set(setting.Key, setting.Value);
			}
			if (hosted || ConfigurationManager.AppSettings["SettingsDir"] == null)
				throw new InvalidOperationException("The settings of " + TestName + ".dll.config are not available.");
		}

		/// <summary>
		/// The store, the DAL and the configuration service check these roles; FullAccess lets a
		/// search see every owner's messages.
		/// </summary>
		public static void UseSystemPrincipal()
		{
			UsePrincipal("System", "Administrator", "FullAccess");
		}

		/// <summary>
		/// A principal named after the test with the given roles.
		/// </summary>
		public static void UsePrincipal(params string[] roles)
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(TestName), roles);
		}
	}
}
