/// <summary>
/// The resource a vein of connected cells holds (written to vein files as its int value).
/// </summary>
public enum ResourceVeinType
{
    METAL = 0,
    SILICA,
}
