using System;
using System.Net;
using System.Net.Sockets;


namespace nsoftware.core {
internal class RedirectingSocket : SocketWrapper
{
    private IPEndPoint redirectEndPoint;
    private IPEndPoint requestedEndPoint;
    internal RedirectingSocket(SocketWrapper inner, ReplayServerClient server): base(((object) inner))
    {
        redirectEndPoint = server.ReplayEndPoint;
    }
    
    
    public override IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
    {
        requestedEndPoint = ((IPEndPoint) remoteEP);
        IAsyncResult result = base.BeginConnect(redirectEndPoint, callback, state);
        return result;
    }
    
}

}
