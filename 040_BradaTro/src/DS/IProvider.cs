/*
 * Contract for a provider that processes data through a stream provider, can be terminated, and
 * reports internal exceptions through an event.
 */
using System.Runtime.Remoting;

/*----------------------------------------------------------------*/
namespace BradaTro.DS
/*----------------------------------------------------------------*/
{

public delegate void InternalExceptionEventHandler (
	object sender, InternalExceptionEventArgs e);

public interface IProvider
{
	void Process (IStreamProvider streamProvider);
	void Terminate();
	event InternalExceptionEventHandler InternalException;
}

}
