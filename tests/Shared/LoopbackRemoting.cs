using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace Tests.Shared
{
	/// <summary>
	/// A remoting channel of the test process on 127.0.0.1, for publishing a component the way a
	/// service's remoting host does.
	/// </summary>
	internal static class LoopbackRemoting
	{
		/// <summary>
		/// A TCP port of 127.0.0.1 that is free when asked.
		/// </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Registers a TCP channel (binary formatter, full type filter level) on a free port of
		/// 127.0.0.1, named name-port.
		/// </summary>
		public static TcpChannel Register(string name, out int port)
		{
			port = FreePort();
			Hashtable props = new Hashtable();
			props["port"] = port;
			props["bindTo"] = "127.0.0.1";
			props["name"] = name + "-" + port;
			BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
			server.TypeFilterLevel = TypeFilterLevel.Full;
			TcpChannel channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), server);
			ChannelServices.RegisterChannel(channel, false);
			return channel;
		}
	}
}
