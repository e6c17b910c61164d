using System;
using System.IO;
using System.Collections;


namespace nsoftware.core {
internal class TraceFileReader : TraceReader
{
    private readonly char[] separator = "|".ToCharArray();
    private bool firstConnect = true;
    internal TraceFileReader(Stream stream):  base(stream)
    {
    }
    
    
    internal ArrayList ReadChunks()
    {
        ArrayList chunks = new ArrayList();
        while(true){
            string line = Lines.ReadLine();
            if((line == null)){
                break;
            }
            
            string[] fields = line.Split(separator);
            string method = TraceReader.GetValue("Method", fields);
            if((((method.Equals("Connect")) || (method.Equals("BeginConnect"))) && (!(TraceReader.GetValue("Exception", fields) == null)))){
                if((firstConnect == false)){
                    break;
                }
                
                firstConnect = false;
            }
            
            string size = TraceReader.GetValue("DataChunkSize", fields);
            if((size != null)){
                byte[] data = new byte[int.Parse(size)];
                Stream.Read(data, 0, data.Length);
                Stream.Seek(2L, SeekOrigin.Current);
                chunks.Add(new TraceChunk(("EndReceive".Equals(method) ? 1 : 2), data));
            }
            
        }
        
        return chunks;
    }
    
}

}
