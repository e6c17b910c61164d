using System;
using System.IO;


namespace nsoftware.core {
internal class TraceReader
{
    internal System.IO.Stream Stream;
    internal LineReader Lines;
    internal TraceReader(System.IO.Stream stream)
    {
        Stream = stream;
        Lines = new LineReader(stream);
    }
    
    
    internal void Close()
    {
        Stream.Close();
    }
    
    
    internal static string GetValue(string name, string[] fields)
    {
        name += "=";
        foreach(string field in fields){
            if((field.StartsWith(name))){
                return field.Substring(name.Length);
            }
            
        }
        
        return null;
    }
    
}

}
