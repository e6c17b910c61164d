using System.Runtime.CompilerServices;

// The poller's classes are internal; the tests drive them directly.
[assembly: InternalsVisibleTo("UMPolling.Tests")]
