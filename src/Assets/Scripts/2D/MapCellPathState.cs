/// <summary>
/// Whether a map cell can be crossed: free ground, blocked by an object, or a blocked cell that rovers leave by.
/// </summary>
public enum MapCellPathState
{
    PASSABLE = 0,
    IMPASSABLE,
    EXIT,
}
