using UnityEngine.UI;

/// <summary>
/// Writes the time still left on a build or upgrade into the label.
/// </summary>
public delegate void SkipTimeUpdate(Text _timeLabel);
