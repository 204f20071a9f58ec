/// <summary>
/// One block cell: its chunk and the local x and y inside it. A null chunk means no cell.
/// </summary>
public struct ChunkBlock
{
    public Chunk chunk;
    public int x;
    public int y;

    public ChunkBlock(Chunk chunk, int x, int y)
    {
        this.chunk = chunk;
        this.x = x;
        this.y = y;
    }
}
