/// <summary>
/// Callback that receives whether the player confirmed the erase prompt.
/// </summary>
public delegate void OnEraseConfirmAction(bool _confirmed);
