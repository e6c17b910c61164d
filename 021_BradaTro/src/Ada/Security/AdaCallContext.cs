using System;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;

namespace BradaTro.Ada.Security;

/// <summary>
/// Scopes a caller identity to the current thread. It is stored in the __remoteIdentity slot,
/// Windows identities are impersonated, and Dispose resets both. Use it in a using block.
/// </summary>
public class AdaCallContext : IDisposable
{
	private const string _cat = "AdaClient";
	
	WindowsImpersonationContext	context;
	bool						setPrincipal;
	object						prevIdentity;

	public AdaCallContext( AdaIdentity identity )
		: this( identity, false )
	{
	}

	public AdaCallContext( AdaIdentity identity, bool setPrincipal )
	{
		this.setPrincipal = setPrincipal;
		// Saved before anything is set, so Dispose can put back an outer context when contexts
		// nest.
		prevIdentity = Thread.GetData( Thread.GetNamedDataSlot( "__remoteIdentity" ) );

		AdaWindowsIdentity windowsIdentity = identity as AdaWindowsIdentity;

		Thread.SetData( Thread.GetNamedDataSlot( "__setPrincipal" ), setPrincipal );

		if ( windowsIdentity != null && windowsIdentity.SystemIdentity != null )
		{
			var data = new AdaLogicalCallContextData( windowsIdentity );

			try
			{
				context = windowsIdentity.SystemIdentity.Impersonate();
			}
			catch( InvalidOperationException e )
			{
				Trace.WriteLine( "Warning: Context - impersonation failed: " + e.Message, _cat );
				data.TrustedConnection = true;
            }

			Thread.SetData( Thread.GetNamedDataSlot( "__remoteIdentity" ), data );
		} else {
			// Forms identities are recorded without impersonation. Any other identity leaves the
			// slot as it was.
			var candidate = identity as AdaFormsIdentity;
			if (candidate != null)
			{
				var data = new AdaLogicalCallContextData((AdaIdentity)candidate);
				Thread.SetData(Thread.GetNamedDataSlot("__remoteIdentity"), data);
			}
		}
	}

	public AdaCallContext(AdaPrincipal principal, bool setPrincipal)
	{
		this.setPrincipal = setPrincipal;
		prevIdentity = Thread.GetData(Thread.GetNamedDataSlot("__remoteIdentity"));
		var data = new AdaLogicalCallContextData(principal);

		AdaWindowsIdentity windowsIdentity = principal.Identity as AdaWindowsIdentity;

		if (windowsIdentity != null && windowsIdentity.SystemIdentity != null)
		{
			try
			{
				context = windowsIdentity.SystemIdentity.Impersonate();
			}
			catch (InvalidOperationException e)
			{
				Trace.WriteLine("Warning: Context - impersonation failed: " + e.Message, _cat);
				data.TrustedConnection = true;
			}
		}

		Thread.SetData(Thread.GetNamedDataSlot("__setPrincipal"), setPrincipal);

		Thread.SetData(Thread.GetNamedDataSlot("__remoteIdentity"), data);
	}

	public static AdaCallContext Enter( bool setPrincipal )
	{        	
		AdaPrincipal principal = Thread.CurrentPrincipal as AdaPrincipal;

		if ( principal != null ) 
		{
			return new AdaCallContext( principal, setPrincipal );
		} 
		else 
		{
			// Without an AdaPrincipal on the thread, falls back to the current Windows account.
			return new AdaCallContext( new AdaWindowsIdentity( WindowsIdentity.GetCurrent() ),
										   setPrincipal );
		}
    }

	#region IDisposable Members

	public void Dispose()
	{
		// Only this thread's values are reset: FreeNamedDataSlot would drop the slot for every
		// thread of the process, including other calls in flight.
		Thread.SetData(Thread.GetNamedDataSlot("__remoteIdentity"), prevIdentity);

		// This slot is cleared rather than restored, even for nested contexts.
		Thread.SetData(Thread.GetNamedDataSlot("__setPrincipal"), null);
		
		if ( context != null )
		{
			context.Undo();
			context.Dispose();
		}

		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Runs on the finalizer thread, which does not own the slots or the impersonation of the
	/// thread that entered the context, so there is nothing it may reset.
	/// </summary>
	~AdaCallContext()
	{
	}

	#endregion
}
