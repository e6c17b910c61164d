using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Net.Sockets;


namespace nsoftware.core {
internal class TraceWriter
{
    private Stream stream;
    private StreamWriter writer;
    private readonly string[] noValues = new string[0];
    internal TraceWriter(Stream stream)
    {
        this.stream = stream;
        writer = new StreamWriter(stream);
        writer.AutoFlush = true;
    }
    
    
    
    internal void Close()
    {
        stream.Close();
    }
    
    
    internal void Enter(string method)
    {
        Enter(method, noValues);
    }
    
    
    internal void Enter(string method, string[] values)
    {
        StringBuilder line = new StringBuilder();
        line.Append("Time=").Append(DateTime.Now).Append("|ThreadId=").Append(Thread.CurrentThread.GetHashCode()).Append("|Method=").Append(method);
        int index = 0;
        while((index < values.Length)){
            line.Append('|').Append(values[index++]).Append('=').Append(values[index++]);
        }
        
        writer.WriteLine(line.ToString());
    }
    
    
    internal void Exit(string method)
    {
        Exit(method, null, noValues);
    }
    
    
    internal void Exit(string method, string[] values)
    {
        Exit(method, null, values);
    }
    
    
    internal void Exit(string method, System.Exception error)
    {
        Exit(method, error, noValues);
    }
    
    
    internal void Exit(string method, System.Exception error, string[] values)
    {
        StringBuilder line = new StringBuilder();
        line.Append("Time=").Append(DateTime.Now).Append("|ThreadId=").Append(Thread.CurrentThread.GetHashCode()).Append("|Method=").Append(method);
        line.Append("|Exception=").Append((((error == null)) ? "null" : error.GetType().ToString()));
        if((error is SocketException)){
            line.Append(':').Append(((SocketException) error).ErrorCode);
        }
        
        int index = 0;
        while((index < values.Length)){
            line.Append('|').Append(values[index++]).Append('=').Append(values[index++]);
        }
        
        writer.WriteLine(line.ToString());
    }
    
    
    internal void WriteData(byte[] buffer, int offset, int count)
    {
        stream.Write(buffer, offset, count);
        writer.WriteLine();
    }
    
}

}
