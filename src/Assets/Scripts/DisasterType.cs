using UnityEngine;

/// <summary>
/// Description of a Disaster Mission's type of event that can occur.
/// </summary>
public enum DisasterType
{
    GENERIC,
    BUILDING,
    POPULATION,
    ROVER,
    SPECIALIST,
    COUNT
}
