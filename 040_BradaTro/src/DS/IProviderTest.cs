/*
 * Contract for a provider test, as returned by DSTests.CreateTest.
 */
using System.Runtime.Remoting;

/*----------------------------------------------------------------*/
namespace BradaTro.DS
/*----------------------------------------------------------------*/
{

public interface IProviderTest
{
	void Test();
}

}
