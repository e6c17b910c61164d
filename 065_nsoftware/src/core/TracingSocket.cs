using System;
using System.Net;
using System.Net.Sockets;


namespace nsoftware.core {
internal class TracingSocket : SocketWrapper
{
    internal SocketWrapper inner;
    private TraceWriter trace;
    private byte[] receiveBuffer = null;
    private int receiveOffset = 0;
    private int receiveSize = 0;
    private byte[] sendBuffer = null;
    private int sendOffset = 0;
    private int sendSize = 0;
    internal TracingSocket(SocketWrapper inner, TraceWriter trace): base(((object) inner))
    {
        this.inner = inner;
        this.trace = trace;
    }
    
    
    public override void Bind(EndPoint localEP)
    {
        trace.Enter("Bind");
        try{
            inner.Bind(localEP);
            trace.Exit("Bind");
        } catch(Exception ex){
            trace.Exit("Bind", ex);
            throw ex;
        }
        
    }
    
    
    public override IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
    {
        trace.Enter("BeginConnect");
        try{
            IAsyncResult result = inner.BeginConnect(remoteEP, callback, state);
            trace.Exit("BeginConnect");
            return result;
        } catch(Exception ex){
            trace.Exit("BeginConnect", ex);
            throw ex;
        }
        
    }
    
    
    public override void EndConnect(IAsyncResult asyncResult)
    {
        trace.Enter("EndConnect");
        try{
            inner.EndConnect(asyncResult);
            trace.Exit("EndConnect");
        } catch(Exception ex){
            trace.Exit("EndConnect", ex);
            throw ex;
        }
        
    }
    
    
    public override IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
    {
        if((receiveBuffer != null)){
            throw new Exception("Call out of sequence [BeginReceive].");
        }
        
        trace.Enter("BeginReceive");
        try{
            receiveBuffer = buffer;
            receiveOffset = offset;
            receiveSize = size;
            IAsyncResult result = inner.BeginReceive(buffer, offset, size, flags, callback, state);
            trace.Exit("BeginReceive");
            return result;
        } catch(Exception ex){
            receiveBuffer = null;
            trace.Exit("BeginReceive", ex);
            throw ex;
        }
        
    }
    
    
    public override int EndReceive(IAsyncResult asyncResult)
    {
        if((receiveBuffer == null)){
            throw new Exception("Call out of sequence [EndReceive].");
        }
        
        trace.Enter("EndReceive");
        int result;
        try{
            int received = inner.EndReceive(asyncResult);
            trace.Exit("EndReceive", new string[] {"Return", received.ToString(), "DataChunkSize", received.ToString()});
            trace.WriteData(receiveBuffer, receiveOffset, received);
            result = received;
        } catch(Exception ex){
            trace.Exit("EndReceive", ex);
            throw ex;
        } finally{
            receiveBuffer = null;
        }
        return result;
    }
    
    
    public override int Send(byte[] buffer, int offset, int size, SocketFlags flags)
    {
        trace.Enter("Send");
        int result;
        try{
            int sent = inner.Send(buffer, offset, size, flags);
            trace.Exit("Send", new string[] {"Return", sent.ToString(), "DataChunkSize", sent.ToString()});
            trace.WriteData(buffer, offset, sent);
            result = sent;
        } catch(Exception ex){
            trace.Exit("Send", ex);
            throw ex;
        }
        
        return result;
    }
    
    
    public override IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
    {
        if((sendBuffer != null)){
            throw new Exception("Call out of sequence [BeginSend].");
        }
        
        trace.Enter("BeginSend");
        try{
            sendBuffer = buffer;
            sendOffset = offset;
            sendSize = size;
            IAsyncResult result = inner.BeginSend(buffer, offset, size, flags, callback, state);
            trace.Exit("BeginSend");
            return result;
        } catch(Exception ex){
            sendBuffer = null;
            trace.Exit("BeginSend", ex);
            throw ex;
        }
        
    }
    
    
    public override void EndSend(IAsyncResult asyncResult)
    {
        if((sendBuffer == null)){
            throw new Exception("Call out of sequence [EndSend].");
        }
        
        trace.Enter("EndSend");
        try{
            try{
                inner.EndSend(asyncResult);
                trace.Exit("EndSend", new string[] {"DataChunkSize", sendSize.ToString()});
                trace.WriteData(sendBuffer, sendOffset, sendSize);
            } catch(Exception ex){
                trace.Exit("EndSend", ex);
                throw ex;
            }
            
        } finally{
            sendBuffer = null;
        }
        
    }
    
    
    public override void Shutdown(SocketShutdown how)
    {
        trace.Enter("Shutdown");
        try{
            inner.Shutdown(how);
            trace.Exit("Shutdown");
        } catch(Exception ex){
            trace.Exit("Shutdown", ex);
            throw ex;
        }
        
    }
    
    
    public override void Close()
    {
        trace.Enter("Close");
        try{
            inner.Close();
            trace.Exit("Close");
        } catch(Exception ex){
            trace.Exit("Close", ex);
            throw ex;
        }
        
    }
    
    
    public override bool Blocking
    {
        get
        {
            bool blocking = inner.Blocking;
            return blocking;
        }
        set
        {
            inner.Blocking = value;
        }
    }
    
    
    public override bool Connected
    {
        get
        {
            bool connected = inner.Connected;
            return connected;
        }
    }
    
    
    public override object GetSocketOption(SocketOptionLevel level, SocketOptionName name)
    {
        object option = inner.GetSocketOption(level, name);
        return option;
    }
    
    
    public override EndPoint LocalEndPoint
    {
        get
        {
            EndPoint endPoint = inner.LocalEndPoint;
            return endPoint;
        }
    }
    
    
    public override bool Poll(int microSeconds, SelectMode selectMode)
    {
        bool ready = inner.Poll(microSeconds, selectMode);
        return ready;
    }
    
    
    public override void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value)
    {
        inner.SetSocketOption(level, name, value);
    }
    
    
    public override void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value)
    {
        inner.SetSocketOption(level, name, value);
    }
    
}

}
