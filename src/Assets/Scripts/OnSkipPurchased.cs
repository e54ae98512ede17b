/// <summary>
/// Finishes what a premium skip was bought for (the two flags are the finisher's own: play effects, and force or report).
/// </summary>
public delegate void OnSkipPurchased(bool _first, bool _second);
