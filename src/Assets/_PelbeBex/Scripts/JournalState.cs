/// <summary>
/// Whether a journal entry can be seen and has been read. Saved as an int.
/// </summary>
public enum JournalState
{
    /// <summary>
    /// The order fixes the saved ints, so add new states only at the end.
    /// </summary>
    LOCKED,
    UNREAD,
    READ
}
