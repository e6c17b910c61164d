/*
 * Loads provider builders from plug-in assemblies listed in a PFSettings.xml file under the given
 * config directory, and hands out providers and provider tests by type name. The constructor reads
 * the settings, then LoadComponents fills the builders map; CreateProvider and CreateTest only
 * look builders up in that map. A row whose assembly, type or initialization fails is traced and
 * skipped, so the map can hold fewer builders than the file lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Configuration;
using System.Reflection;
using System.IO;
using BradaTro.Exceptions;
using System.Data;

namespace BradaTro.DS
{
	public class ProvidersFactory
	{
		private const string _cat = "ProvidersFactory";
		private const string settingsFile = "PFSettings.xml";
		/// <summary>
		/// Typed dataset filled from the settings file; each ProviderBuilder row gives an assembly
		/// path, a builder type name and the key it is registered under.
		/// </summary>
		private PFSettings SettingsDS;
		private string configDir;
		/// <summary>
		/// Keyed by the row's Type column; filled only by LoadComponents and read by the Create
		/// methods.
		/// </summary>
		private Dictionary<string, IProviderBuilder> builders;

		public ProvidersFactory(string configDir)
		{
			this.configDir = configDir;
			string settingsPath = Path.Combine(configDir, settingsFile);
			Trace.WriteLine("Initializing from: " + configDir, _cat);

			SettingsDS = new PFSettings();

			try
			{
				// IgnoreSchema reads the data into the dataset's built-in schema; only IO and XML
				// errors become FactoryFailed, and any other exception leaves the constructor
				// unwrapped.
				SettingsDS.ReadXml(settingsPath, XmlReadMode.IgnoreSchema);
			}
			catch (IOException ioe)
			{
				Trace.WriteLine("Error: Load settings IO - " + ioe.Message, _cat);
				throw new DSException(DSError.FactoryFailed, ioe);
			}
			catch (System.Xml.XmlException xmle)
			{
				Trace.WriteLine("Error: Load settings Format - " + xmle.Message, _cat);
				throw new DSException(DSError.FactoryFailed, xmle);
			}

			LoadComponents();
			Trace.WriteLine("Initializing completed", _cat);
		}

		private void LoadComponents()
		{
			Trace.WriteLine("Load builders", _cat);
			builders = new Dictionary<string, IProviderBuilder>(2);

			// ProductPath must be present in appSettings, because Path.Combine below rejects null
			// and that call is outside any try.
			string productPath = ConfigurationManager.AppSettings["ProductPath"];

			foreach (PFSettings.ProviderBuilderRow row in SettingsDS.ProviderBuilder)
			{
				string assemblyPath = row.Path;

				// Compose full path:
				if (File.Exists(Path.Combine(productPath, assemblyPath)))
					assemblyPath = Path.Combine(productPath, assemblyPath);

				Assembly asm;

				try
				{
					Trace.WriteLine("Loading builder from: " + assemblyPath, _cat);
					asm = Assembly.LoadFrom(assemblyPath);
				}
				catch (Exception ioe)
				{
					Trace.WriteLine("Warning: Cannot load provider buider, IO: " + ioe.Message, _cat);
					continue;
				}

				Trace.WriteLine("LoadComponents. Assembly loaded: " + assemblyPath, _cat);

				Type prov = asm.GetType(row.BuilderObject);

				if (prov == null)
				{
					Trace.WriteLine("Warning-LoadComponents. Type not found: " + row.BuilderObject + ", assembly: " + assemblyPath, _cat);
					continue;
				}

				// Rejects types that cannot be cast to IProviderBuilder, so the cast after
				// CreateInstance cannot produce null for a found type.
				if (!typeof(IProviderBuilder).IsAssignableFrom(prov))
				{
					Trace.WriteLine("Warning-LoadComponents. Type not supported: " + row.BuilderObject + ", assembly: " + assemblyPath, _cat);
					continue;
				}


				Trace.WriteLine("LoadComponents. Create object: " + assemblyPath + ", " + row.BuilderObject, _cat);

				try
				{
					IProviderBuilder builder = Activator.CreateInstance(prov) as IProviderBuilder;
					Trace.WriteLine("LoadComponents. Initialize builder", _cat);

					// A builder that returns false from Init is dropped and never registered.
					if (!builder.Init(configDir))
					{
						Trace.WriteLine("Warning: LoadComponents. Cannot initialize: " + assemblyPath + ", " + row.BuilderObject, _cat);
						continue;
					}

					// The indexer overwrites, so if two rows share a Type, the last one that loads
					// and initializes is the one used.
					builders[row.Type] = builder;
					Trace.WriteLine("LoadComponents. Component initialized OK", _cat);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning: LoadComponents. Cannot instantiate builder: " + assemblyPath + ", " + row.BuilderObject + " error: " + ex.Message, _cat);
				}
				catch
				{
					Trace.WriteLine("Warning: LoadComponents. Cannot instantiate builder: UNKNOWN", _cat);
				}
			}
		}

		public IProvider CreateProvider(string type, string configString)
		{
			Trace.WriteLine("CreateProvider. Type: " + type, _cat);
			IProviderBuilder builder;
			// TryGetValue leaves builder null when the key is missing, which the check below turns
			// into BuilderNotFound.
			builders.TryGetValue(type, out builder);
			
			if (builder == null)
			{
				Trace.WriteLine("Warning: CreateProvider: builder does not exist: " + type, _cat);
				throw new DSException(DSError.BuilderNotFound);
			}

			try
			{
				IProvider ret = builder.CreateProvider(configString);
				Trace.WriteLine("Provider is ready: " + ret.GetType(), _cat);
				return ret;
			
			}
			catch (DSException dsex)
			{
				// A DSException from the builder passes through unchanged to keep its own error
				// code; anything else, including the NullReferenceException raised when the
				// builder returns null, becomes BuilderFailed.
				throw;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error: Cannot create provider - " + exc.Message, _cat);
				throw new DSException(DSError.BuilderFailed, exc);
			}
		}

		public IProviderTest CreateTest(string type, string configString)
		{
			Trace.WriteLine("CreateTest. Type: " + type, _cat);
			IProviderBuilder builder;
			builders.TryGetValue(type, out builder);

			if (builder == null)
			{
				Trace.WriteLine("Warning: CreateTest: builder does not exist: " + type, _cat);
				throw new DSException(DSError.BuilderNotFound);
			}

			try
			{
				// Same lookup and wrapping rules as CreateProvider, applied to the builder's test
				// object.
				IProviderTest ret = builder.CreateTest(configString);
				Trace.WriteLine("Test is ready: " + ret.GetType(), _cat);

				return ret;

			}
			catch (DSException dsex)
			{
				throw;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error: Cannot create provider test - " + exc.Message, _cat);
				throw new DSException(DSError.BuilderFailed, exc);
			}
		}
	}
}
