/// <summary>
/// Ties a LevelElement to its starting column and row, plus a separate float ItemY.
/// </summary>
public class LevelElementReference
{
    public LevelElement Element { get; set; }
    public int StartX { get; set; }
    public int StartY { get; set; }
    public float ItemY { get; set; }

    public override string ToString()
    {
        return Element + " at " + StartX + ", " + StartY;
    }
}
