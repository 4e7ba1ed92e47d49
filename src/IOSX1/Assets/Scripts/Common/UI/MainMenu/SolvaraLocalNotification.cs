using System;

/// <summary>
/// Local (on-device) notifications telling the player that stamina or arena tickets are full again.
/// On this machine there is no notification centre: the queued notification is kept in memory.
/// </summary>
public static class SolvaraLocalNotification
{
	public static DateTime? LivesFullNotificationTime;
	public static DateTime? ArenaLivesFullNotificationTime;

	public static void QueueLivesFullLocalNotification(int secondsFromNow)
	{
		LivesFullNotificationTime = DateTime.UtcNow.AddSeconds(secondsFromNow);
	}

	public static void EmptyLivesFullLocalNotification()
	{
		LivesFullNotificationTime = null;
	}

	public static void QueueArenaLivesFullLocalNotification(int secondsFromNow)
	{
		ArenaLivesFullNotificationTime = DateTime.UtcNow.AddSeconds(secondsFromNow);
	}

	public static void EmptyArenaLivesFullLocalNotification()
	{
		ArenaLivesFullNotificationTime = null;
	}
}
