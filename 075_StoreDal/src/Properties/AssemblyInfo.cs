using System.Runtime.CompilerServices;

// DatabaseTimestamp.cs (the timestamp types) moved here from Store.UpdatesNotification to break the
// Store.Dal <-> Store.UpdatesNotification reference cycle; their internal members stay reachable
// from the assembly they came from.
[assembly: InternalsVisibleTo("Store.UpdatesNotification")]
