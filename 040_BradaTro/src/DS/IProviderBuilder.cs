using System.Runtime.Remoting;

/*----------------------------------------------------------------*/
namespace BradaTro.DS
/*----------------------------------------------------------------*/
{

/// <summary>
/// Builders are selected by type through the factory.
/// </summary>
public interface IProviderBuilder
{
	/// <summary>
	/// Initializes the builder.
	/// </summary>
	/// <param name="configDir">The configuration path directory</param>
	/// <returns>bool</returns>
	bool Init (string configDir);

	/// <summary>
	/// Creates a source provider
	/// </summary>
	/// <param name="configString">The configuration string</param>
	/// <returns>A new provider</returns>
	IProvider CreateProvider (string configString);

	/// <summary>
	/// Creates a provider test
	/// </summary>
	/// <param name="configString">The configuration string</param>
	/// <returns>A provider test</returns>
	IProviderTest CreateTest (string configString);
}

}
