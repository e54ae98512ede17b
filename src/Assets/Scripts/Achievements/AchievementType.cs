/*
 * Lists the kinds of achievement progress; the upgrade overlay reports UPGRADE_BUILDING and
 * UPGRADE_ROVER to the achievement manager with a count and a key.
 */
using UnityEngine;

/// <summary>
/// Description of a specific type of Achievement.
/// </summary>
public enum AchievementType
{
    UPGRADE_BUILDING,
    UPGRADE_ROVER,
    CLEAR_DEBRIS,
    COLLECT_RESOURCE,
    COMPLETE_MISSION,
    HIRE_SPECIALIST,
    BUILD_BUILDINGS,
    BUILD_ROVERS,
    BUILD_SHUTTLES,
    MAX_SPECIALIST,
    COMPLETE_STORY,
    SURVIVE_DISASTER,
    RESCUE_SPECIALISTS,
    MAX_EXPLORATION,
    MAX_ENGINEERING,
    MAX_PRODUCTION,
    MAX_SOCIAL,
    TUTORIAL,
    SCAN
}
