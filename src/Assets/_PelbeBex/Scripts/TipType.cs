/// <summary>
/// The in-game tips, in the order of TipManager.convoNames. LAST is their count.
/// </summary>
public enum TipType
{
    DAMAGED_ROVER,
    DEAD_SPECIALIST,
    LOW_POWER,
    STUCK_ROVER,
    /// <summary>
    /// LAST must stay last, so add new tips before it.
    /// </summary>
    LAST
}
