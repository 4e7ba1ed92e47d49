/*
 * Mission data for events, with no members beyond MissionData's.
 */
using System;

[Serializable]
public class EventMissionData : MissionData
{
}
