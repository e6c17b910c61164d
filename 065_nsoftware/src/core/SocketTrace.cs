using System;
using System.IO;

namespace nsoftware.core {
internal class SocketTrace : IDisposable
{
    internal string basePath;
    internal FileMode mode = FileMode.Truncate;
    internal int fileCounter = 0;
    internal string serverAddress;
    internal string[] options;
    internal bool checkSentBytes = true;
    internal bool compressed = false;
    internal TraceWriter writer = null;
    internal TraceReader reader = null;
    internal ReplayServerClient replayServer = null;
    internal SocketTrace(string settings)
    {
        options = settings.Split(new char[] {';'});
        basePath = Path.GetFullPath(options[0]);
        foreach(string option in options){
            switch(option.ToLower()){
            case "onefileperconnection":
                fileCounter = 1;
                break;
            case "dontchecksentbytes":
                checkSentBytes = false;
                break;
            case "replay":
                mode = FileMode.Open;
                break;
            case "overwrite":
                mode = FileMode.Create;
                break;
            case "append":
                mode = FileMode.Append;
                break;
            case "record":
                if((mode == FileMode.Truncate)){
                    mode = FileMode.CreateNew;
                }
                
                break;
            }
            if(option.ToLower().StartsWith("serveraddress:")){
                serverAddress = option.Substring("serveraddress:".Length).Trim();
            }
            
        }
        
        if((mode == FileMode.Truncate)){
            mode = FileMode.CreateNew;
            throw new Exception("Please specify tracing mode {overwrite, append, record, replay}");
        }
        
    }
    
    
    
    internal SocketWrapper Wrap(SocketWrapper socket)
    {
        SocketWrapper result;
        string fileName;
        if((fileCounter != 0)){
            fileName = (basePath + (fileCounter++));
        } else{
            fileName = basePath;
        }
        string path = fileName;
        if((mode == FileMode.Open)){
            if((serverAddress != null)){
                if((replayServer == null)){
                    replayServer = new ReplayServerClient(serverAddress, options);
                    Stream firstStream = new FileStream(path, mode, FileAccess.Read);
                    replayServer.Upload(firstStream);
                } else if((fileCounter != 0)){
                    Stream nextStream = new FileStream(path, mode, FileAccess.Read);
                    replayServer.Upload(nextStream);
                }
                
                socket = new RedirectingSocket(socket, replayServer);
            } else{
                if(((reader == null) || (fileCounter != 0))){
                    Stream readStream = new FileStream(path, mode, FileAccess.Read);
                    if((reader != null)){
                        reader.Close();
                    }
                    
                    reader = new TraceFileReader(readStream);
                }
                
                socket = new ReplaySocket(((TraceFileReader) reader), checkSentBytes);
            }
            
        } else{
            if(((writer == null) || (fileCounter != 0))){
                Stream writeStream = new FileStream(path, mode, FileAccess.Write);
                if((writer != null)){
                    writer.Close();
                }
                
                writer = new TraceWriter(writeStream);
            }
            
            socket = new TracingSocket(socket, writer);
        }
        
        result = socket;
        return result;
    }
    
    
    public void Dispose()
    {
        try{
            writer.Close();
        } catch(Exception){
        }
        
        try{
            reader.Close();
        } catch(Exception){
        }
        
    }
    
    
    internal bool IsReplay()
    {
        bool replay = (mode == FileMode.Open);
        return replay;
    }
    
}

}
