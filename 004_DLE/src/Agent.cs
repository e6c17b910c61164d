/*
 * Loads data-access resolver plugins and hands out upload transactions for data items. Init reads
 * a settings file from the given directory. Each row of that file names an assembly path, a type
 * and an application ID. The type is loaded by reflection, checked against IDalResolver, and
 * created into a table keyed by application ID. BeginTransaction uses the item's application ID to
 * pick a resolver, asks it for an uploader, and wraps that uploader with the temporary path in an
 * AgentTransaction. Init must therefore run first; until then the table is empty and every
 * BeginTransaction returns null.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Transactions;
using DLE.Base;
using ML.Remoting;

namespace DLE
{
	public class Agent:MarshalByRefObject, IRemotingComponent
	{
		/// <summary>
		/// Trace category shared by every message the agent writes.
		/// </summary>
		private const string _cat = "DLEAgent";
		/// <summary>
		/// The first Agent constructed, whether directly or through CreateInstance, becomes the
		/// shared instance; later ones still work but are not recorded.
		/// </summary>
		public Agent()
		{
			if ( _instance == null )
			{
				_instance = this;
			}
		}
		public static Agent CreateInstance()
		{
			if ( _instance == null )
			{
				_instance = new Agent();
			}
			return _instance;
		}
		/// <summary>
		/// Returns null, after tracing, when no resolver is registered for the application ID or
		/// the resolver supplies no uploader, so callers must check the result.
		/// </summary>
		public AgentTransaction BeginTransaction( DataItem item, Transaction xact)
		{
			IDalResolver resolver = ( IDalResolver ) _hashResolvers[ item.ApplicationID];
			if ( resolver == null )
			{
				Trace.WriteLine( string.Format( "ERROR: no resolver registered for appid[{0}]", item.ApplicationID), _cat);
				return null;
			}
			IDalUpload uploader = resolver.ResolveDal( item);
			if ( uploader == null )
			{
				Trace.WriteLine( string.Format( "ERROR: resolver failed to supply dal for appid[{0}]", item.ApplicationID), _cat);
				return null;
			}
			AgentTransaction trans = new AgentTransaction( item, xact, uploader, _tempPath);
			return trans;
		}
		/// <summary>
		/// A null lease makes the remoted agent live for as long as its process does.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		/// <summary>
		/// A bad row (unloadable assembly, missing type, wrong interface, throwing constructor) is
		/// traced and skipped; only a failure to read the settings themselves makes this return
		/// false.
		/// </summary>
		public bool Init(string ConfigDir)
		{
			Trace.WriteLine( "Initializing...", _cat);
			// Resolved to an absolute path once here; every transaction created afterwards puts
			// its temporary files there.
			_tempPath = Path.GetFullPath( ConfigurationManager.AppSettings[ "TempPath"]);
			Trace.WriteLine( "Temporary storage: " + _tempPath, _cat);
			// load resolvers
			try
			{
				AgentSettings settings = new AgentSettings();
				settings.ReadXml( Path.Combine( ConfigDir, "AgentSettings.xml"));
				AgentSettings.DalResolverDataTable resolvers = settings.DalResolver;
				foreach ( AgentSettings.DalResolverRow row in resolvers.Rows)
				{
					string assemblyPath = row.Path;
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFrom( assemblyPath);
					}
					catch ( Exception ex)
					{
						Trace.WriteLine( string.Format( "ERROR: failed to load assembly[{0}], err[{1}]", assemblyPath, ex.Message), _cat);
						continue;
					}
					Type resType = assembly.GetType( row.Object);
					if ( resType == null )
					{
						Trace.WriteLine( string.Format( "ERROR: no type [{0}] found in assembly [{1}]", row.Object, row.Path), _cat);
						continue;
					}
					// Checked before construction, so types that are not resolvers are never
					// instantiated.
					if ( !typeof( DLE.Base.IDalResolver).IsAssignableFrom( resType))
					{
						Trace.WriteLine( string.Format( "ERROR: type[{1}\\{0}] does not implement IDalResolver interface", row.Object, row.Path), _cat);
						continue;
					}
					DLE.Base.IDalResolver res = null;
					try
					{
						res = ( DLE.Base.IDalResolver ) Activator.CreateInstance( resType);
					}
					catch ( Exception ex)
					{
						Trace.WriteLine( string.Format( "ERROR: failed to create instance of dal resolver[{0}\\{1}], err[{2}]", row.Path, row.Object, ex.Message), _cat);
						continue;
					}
					// If two rows share an application ID, the later row replaces the earlier
					// resolver.
					_hashResolvers[ row.AppID] = res;
					Trace.WriteLine( string.Format( "Init: dal[{0}] for[{1}] loaded", row.Object, row.AppID), _cat);
				}
			}
			catch ( Exception ex)
			{
				Trace.WriteLine( "ERROR: Init: failed to read settings: " + ex.Message, _cat);
				return false;
			}
			Trace.WriteLine( "Initializing...ok", _cat);
			return true;
		}
		public void UnInit()
		{
		}
		static private Agent _instance;
		private Hashtable _hashResolvers = new Hashtable();
		private string _tempPath;
	}
}
