/// <summary>
/// Whether a map cell has been explored yet (saved as its int value).
/// </summary>
public enum MapCellVisibilityState
{
    NOT_EXPLORED = 0,
    DEEP_EXPLORED,
}
