using System.Text;


namespace nsoftware.core {
internal class LineReader
{
    private System.IO.Stream stream;
    internal LineReader(System.IO.Stream stream)
    {
        this.stream = stream;
    }
    
    
    internal string ReadLine()
    {
        StringBuilder line = new StringBuilder();
        int value;
        string result;
        while(true){
            value = stream.ReadByte();
            if((value == -1)){
                result = ((line.Length != 0) ? line.ToString() : null);
                break;
            } else if((value == 13)){
                stream.ReadByte();
                result = line.ToString();
                break;
            }
            
            line.Append(((char) value));
        }
        
        return result;
    }
    
}

}
