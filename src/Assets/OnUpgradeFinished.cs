/// <summary>
/// Called when the upgrade overlay has started an upgrade.
/// </summary>
public delegate void OnUpgradeFinished();
