using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace nsoftware.core {
internal class SocketWrapper
{
    public Socket InnerSocket;
    private bool connectPending = false;
    private bool receivePending = false;
    private bool sendPending = false;
    private bool useNativeAsync = true;
    public SocketWrapper(object source)
    {
        if((source is SocketWrapper)){
            InnerSocket = ((SocketWrapper) source).InnerSocket;
            useNativeAsync = ((SocketWrapper) source).useNativeAsync;
        } else{
            InnerSocket = ((Socket) source);
        }
        
    }
    
    
    public SocketWrapper(object source, bool nativeAsync): this(source)
    {
        useNativeAsync = nativeAsync;
    }
    
    
    public virtual IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
    {
        IAsyncResult result;
        if(useNativeAsync){
            result = InnerSocket.BeginConnect(remoteEP, callback, state);
        } else{
            if(connectPending){
                throw new Exception("An unknown error was thrown.");
            }
            
            connectPending = true;
            ConnectResult pending = new ConnectResult(state);
            Thread worker = new Thread(new ConnectWorker(InnerSocket, remoteEP, callback, pending).Run);
            worker.IsBackground = true;
            worker.Start();
            result = pending;
        }
        
        return result;
    }
    
    
    public virtual IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
    {
        IAsyncResult result;
        if(useNativeAsync){
            result = InnerSocket.BeginReceive(buffer, offset, size, flags, callback, state);
        } else{
            if(receivePending){
                throw new Exception("An unknown error was thrown.");
            }
            
            receivePending = true;
            ReceiveResult pending = new ReceiveResult(state);
            Thread worker = new Thread(new ReceiveWorker(InnerSocket, buffer, offset, size, flags, callback, pending).Run);
            worker.IsBackground = true;
            worker.Start();
            result = pending;
        }
        
        return result;
    }
    
    
    public virtual IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
    {
        IAsyncResult result;
        if(useNativeAsync){
            result = InnerSocket.BeginSend(buffer, offset, size, flags, callback, state);
        } else{
            if(sendPending){
                throw new Exception("An unknown error was thrown.");
            }
            
            sendPending = true;
            SendResult pending = new SendResult(state);
            Thread worker = new Thread(new SendWorker(InnerSocket, buffer, offset, size, flags, callback, pending).Run);
            worker.IsBackground = true;
            worker.Start();
            result = pending;
        }
        
        return result;
    }
    
    
    public virtual void Bind(EndPoint localEP)
    {
        InnerSocket.Bind(localEP);
    }
    
    
    public virtual bool Blocking
    {
        get
        {
            bool blocking = InnerSocket.Blocking;
            return blocking;
        }
        set
        {
            InnerSocket.Blocking = ((value) ? (value) : (!(useNativeAsync)));
        }
    }
    
    
    public virtual void Close()
    {
        InnerSocket.Close();
    }
    
    
    public virtual bool Connected
    {
        get
        {
            bool connected = InnerSocket.Connected;
            return connected;
        }
    }
    
    
    public virtual object GetSocketOption(SocketOptionLevel level, SocketOptionName name)
    {
        object option = InnerSocket.GetSocketOption(level, name);
        return option;
    }
    
    
    public virtual EndPoint LocalEndPoint
    {
        get
        {
            EndPoint endPoint = InnerSocket.LocalEndPoint;
            return endPoint;
        }
    }
    
    
    public virtual bool Poll(int microSeconds, SelectMode selectMode)
    {
        bool ready = InnerSocket.Poll(microSeconds, selectMode);
        return ready;
    }
    
    
    public virtual int Send(byte[] buffer, int offset, int size, SocketFlags flags)
    {
        int sent = InnerSocket.Send(buffer, offset, size, flags);
        return sent;
    }
    
    
    public virtual void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value)
    {
        InnerSocket.SetSocketOption(level, name, value);
    }
    
    
    public virtual void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value)
    {
        InnerSocket.SetSocketOption(level, name, value);
    }
    
    
    public virtual void EndConnect(IAsyncResult asyncResult)
    {
        if(useNativeAsync){
            InnerSocket.EndConnect(asyncResult);
        } else{
            connectPending = false;
            Exception error = ((ConnectResult) asyncResult).Error;
            if((error != null)){
                throw error;
            }
            
        }
        
    }
    
    
    public virtual int EndReceive(IAsyncResult asyncResult)
    {
        int received;
        if(useNativeAsync){
            received = InnerSocket.EndReceive(asyncResult);
        } else{
            receivePending = false;
            Exception error = ((ReceiveResult) asyncResult).Error;
            if((error != null)){
                throw error;
            }
            
            received = ((ReceiveResult) asyncResult).BytesReceived;
        }
        
        return received;
    }
    
    
    public virtual void EndSend(IAsyncResult asyncResult)
    {
        if(useNativeAsync){
            InnerSocket.EndSend(asyncResult);
        } else{
            sendPending = false;
            Exception error = ((SendResult) asyncResult).Error;
            if((error != null)){
                throw error;
            }
            
        }
        
    }
    
    
    public virtual void Shutdown(SocketShutdown how)
    {
        InnerSocket.Shutdown(how);
    }
    
}

}
