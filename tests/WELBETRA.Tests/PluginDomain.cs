using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace WELBETRA.Tests
{
	/// <summary>
	/// A temporary folder and an application domain whose configuration file carries the given
	/// appSettings, the way the attendant service hosts each plug-in.
	/// </summary>
	public sealed class PluginDomain : IDisposable
	{
		public readonly string Root;
		public readonly AppDomain Domain;

		public PluginDomain(IDictionary<string, string> settings)
		{
			Root = Path.Combine(Path.GetTempPath(), "wbt-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Root);
			StringBuilder config = new StringBuilder("<?xml version=\"1.0\"?><configuration><appSettings>");
			foreach (KeyValuePair<string, string> kv in settings)
			{
				config.AppendFormat("<add key=\"{0}\" value=\"{1}\" />", kv.Key, kv.Value.Replace("{root}", Root));
			}
			config.Append("</appSettings></configuration>");
			string configFile = Path.Combine(Root, "plugin.config");
			File.WriteAllText(configFile, config.ToString());
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = configFile;
			Domain = AppDomain.CreateDomain("plugin-" + Guid.NewGuid().ToString("N"), null, setup);
		}

		public string Dir(string name)
		{
			string dir = Path.Combine(Root, name);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public T Create<T>()
		{
			return (T)Domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}

		/// <summary>
		/// Waits until the condition holds or the time is up.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Thread.Sleep(200);
			}
			return true;
		}

		public void Dispose()
		{
			try { AppDomain.Unload(Domain); } catch (Exception) { }
			try { Directory.Delete(Root, true); } catch (Exception) { }
		}
	}

	/// <summary>
	/// Runs inside a plug-in domain: prepares the in-process components a plug-in reaches through
	/// CreateInstance when no remoting client entry redirects them.
	/// </summary>
	public class DomainRunner : MarshalByRefObject
	{
		/// <summary>
		/// Core's configuration service at url, as the WELBETRA remoting host's client entry names it.
		/// </summary>
		public void UseCore(string url)
		{
			System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(typeof(BradaTro.CS.CSCoordinator), url);
		}

		public void InitConfig(string dataDir)
		{
			WELBETRA.Configuration.Config.CreateInstance().Init(dataDir);
		}

		public bool InitAgent(string dataDir)
		{
			return DLE.Agent.CreateInstance().Init(dataDir);
		}

		public int Uploaded()
		{
			return FakeDalUpload.Received.Count;
		}

		public string UploadedSource(int i)
		{
			return FakeDalUpload.Received[i];
		}
	}

	/// <summary>
	/// The Store's side of an upload, recording the envelopes the DLE agent hands over.
	/// </summary>
	public class FakeDalResolver : DLE.Base.IDalResolver
	{
		public DLE.Base.IDalUpload ResolveDal(DLE.Base.DataItem xact)
		{
			return new FakeDalUpload();
		}
	}

	public class FakeDalUpload : DLE.Base.IDalUpload
	{
		public static readonly List<string> Received = new List<string>();

		public System.Collections.Hashtable Upload(System.Collections.Hashtable objects)
		{
			System.Collections.Hashtable refs = new System.Collections.Hashtable();
			foreach (System.Collections.DictionaryEntry de in objects)
			{
				BradaTro.Enveloping.Envelope e = (BradaTro.Enveloping.Envelope)de.Value;
				Received.Add(e.Source.File);
				refs[de.Key] = Guid.NewGuid();
			}
			return refs;
		}

		public Type ResolveType(string AssemblyName, string TypeName)
		{
			return Type.GetType(TypeName + ", " + AssemblyName);
		}
	}
}
