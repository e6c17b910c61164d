namespace nsoftware.core {
internal class TraceChunk
{
    internal int Direction;
    internal byte[] Data;
    internal TraceChunk(int direction, byte[] data)
    {
        Direction = direction;
        Data = data;
    }
    
}

}
