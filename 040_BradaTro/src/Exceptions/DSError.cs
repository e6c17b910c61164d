using System.Security.Principal;
using System.Xml.Serialization;

/*----------------------------------------------------------------*/
namespace BradaTro.Exceptions
/*----------------------------------------------------------------*/
{

public enum DSError
{
    Empty = 0,

	/// <summary>
	/// Following members count up from here: FactoryFailed is 6202, and QueueFull is 6208.
	/// </summary>
	Unknown = 6201,
	FactoryFailed,
	BuilderNotFound,
	BuilderFailed,
	SourceOpenFailed,
	MessageOpenFailed,
	TargetSaveFailed,
	QueueFull,
	/// <summary>
	/// A plug-in could not read its settings or set itself up (6209).
	/// </summary>
	InitFailed,

	/// <summary>
	/// Fixed at 9999 so that new codes added above do not shift it.
	/// </summary>
	CriticalFailureRequireReload = 9999
}

}
