using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;


namespace nsoftware.core {
internal class ReplayServerClient
{
    private Socket socket;
    private string[] options = null;
    internal IPEndPoint ReplayEndPoint = null;
    internal ReplayServerClient(string serverAddress, string[] options)
    {
        IPAddress address = null;
        try{
            address = IPAddress.Parse(serverAddress);
        } catch(Exception){
        }
        
        if((address == null)){
            address = Dns.Resolve(serverAddress).AddressList[0];
        }
        
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try{
            socket.Connect(new IPEndPoint(address, 55555));
        } catch(System.Exception){
            if(((serverAddress.ToLower().Equals("localhost")) || (serverAddress.Equals("127.0.0.1")))){
                try{
                    Process.Start("TestFramework.exe");
                } catch(System.Exception){
                    try{
                        Process.Start("\\dev\\branches\\v7_beta\\TestFramework\\bin\\Debug\\TestFramework.exe");
                    } catch(System.Exception){
                        Process.Start("\\dev\\trunk\\TestFramework\\bin\\Debug\\TestFramework.exe");
                    }
                    
                }
                
                Thread.Sleep(1000);
                socket.Connect(new IPEndPoint(address, 55555));
            }
            
        }
        
        this.options = options;
    }
    
    
    internal void Upload(Stream trace)
    {
        try{
            StringBuilder parameters = new StringBuilder("SocketTraceParams=");
            foreach(string option in options){
                if((!option.ToLower().StartsWith("serveraddress:"))){
                    parameters.Append(option).Append(";");
                }
                
            }
            
            StringBuilder header = new StringBuilder();
            header.Append("SocketTraceParams: ").Append(parameters.ToString()).Append("\r\n").Append("Content-Length: ").Append(trace.Length).Append("\r\n").Append("\r\n");
            socket.Send(Encoding.ASCII.GetBytes(header.ToString()));
            byte[] content = new byte[trace.Length];
            trace.Read(content, 0, content.Length);
            socket.Send(content);
            string result = null;
            string ipAddress = null;
            int ipPort = 0;
            byte[] buffer = new byte[4096];
            while((result == null)){
                int received = socket.Receive(buffer);
                string[] lines = Encoding.ASCII.GetString(buffer, 0, received).Split("\r\n".ToCharArray());
                foreach(string line in lines){
                    string lower = line.ToLower();
                    if((lower.StartsWith("ipaddress:"))){
                        ipAddress = line.Substring("ipaddress:".Length).Trim();
                    } else if((lower.StartsWith("ipport:"))){
                        ipPort = int.Parse(line.Substring("ipport:".Length).Trim());
                    } else if((lower.StartsWith("result:"))){
                        result = line.Substring("result:".Length).Trim();
                    }
                    
                }
                
            }
            
            ReplayEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), ipPort);
        } finally{
            if((trace != null)){
                try{
                    trace.Close();
                } catch(Exception){
                }
                
            }
            
        }
        
    }
    
}

}
