/*
 * Exposes provider tests over .NET Remoting: Init builds a ProvidersFactory from a configuration
 * directory, and CreateTest then asks that factory for a test of the named type. Init must run
 * first, since the factory field is set only there.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using BradaTro.Exceptions;

/*----------------------------------------------------------------*/
namespace BradaTro.DS
/*----------------------------------------------------------------*/
{

public class DSTests : MarshalByRefObject, ML.Remoting.IRemotingComponent
{
	const string _cat = "DSTest";

	private ProvidersFactory providersFactory;

	public DSTests()
	{
		// Blank
	}

	public bool Init (string configDir) 
	{
		try 
		{
			providersFactory = new ProvidersFactory (configDir);
		}
		catch (DSException ex)
		{
			Trace.WriteLine ("Error-Init. Cannot create factory: " +
				ex.Message, _cat);
			// Rethrowing hands the original exception to the caller after it is traced under the
			// DSTest category, so Init never returns false.
			throw;
		}

		return true;
	}

	public void UnInit()
	{
		// Blank
	}

	[PrincipalPermission( SecurityAction.Demand, Role="System")]
	[PrincipalPermission( SecurityAction.Demand, Role="Administrator")]
	public IProviderTest CreateTest (string type, string configString)
	{
		Trace.WriteLine ("CreateTest. Type: " + type, _cat);
		return providersFactory.CreateTest (type, configString);
	}
	
	public bool	Test()
	{
		return true;
	}
	
	[SecurityPermission( SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.Infrastructure )]
	public override object InitializeLifetimeService()
	{
		// Prevent .NET Remoting's leases and sponsors.
		return null;
	}
}

}
