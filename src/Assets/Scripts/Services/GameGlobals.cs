using System;

/// <summary>
/// Release settings and game balance constants.
/// The server addresses come from the GAME_SERVER_URL setting (environment variable); the host may assign them.
/// </summary>
public static class GameGlobals
{
	#region Release
	public static string WebServerAddr = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8642";
	public static string WebServerAddrHttp = WebServerAddr;
	public static string ChatServerAddr = WebServerAddr;

	public const int Build = 1;
	public const string Platform = "Android";
	public static readonly string PhotonBuildString = Build.ToString();
	public const ReleaseRegion Region = ReleaseRegion.SouthEastAsia;
	public const ConnectionTypeEnum ConnectionType = ConnectionTypeEnum.Development;
	public const bool ActivateAnalytics = true;
	public const string APP_STORE_URL = "https://play.google.com/store/apps/details?id=com.brarolin.battlespheres";
	public const string AndroidProjectNumber = "YOUR_GCM_PROJECT_NUMBER";
	#endregion

	#region Time (seconds)
	public const int SecondsInDays = 86400;
	public const int ArenaTimeOffset = 4 * SecondsInDays; // arena weeks start on Monday 00:00 UTC
	public const int LifeGainInterval = 300;
	public const int ArenaStaminaGainInterval = 3600;
	public const int BringFriendToBattleInterval = 6 * 3600;
	public const float PressAndHoldDuration = 0.5f;
	#endregion

	#region Balance
	public const int NumTeamsTotal = 3;
	public const int NumTeamSlots = 4;
	public const int MaxUserLevel = 100;
	public const int MaxSkillLvl = 10;
	public const int ArenaStaminaCap = 5;
	public const int TotalReferralsAllowed = 10;
	public const int BATTLE_TOWER_WORLD_ID = 100;

	public const int GemGachaCost = 50;
	public const int OrbGachaCost = 200;
	public const int BattleWithFriendOrbGained = 10;
	public const int BattleWithStrangerOrbGained = 5;

	public const int StaminaRefillCost = 10;
	public const int ArenaStaminaRefillCost = 10;
	public const int BoxExpandCost = 10;
	public const int UnlockChapterGem = 10;
	public const int BattleTowerRemoveFatigueGemReq = 5;

	/// <summary>
	/// Gems to revive the team, rising with each revive in the same game.
	/// </summary>
	public static int ReviveCost(int reviveCount)
	{
		return 5 * (reviveCount + 1);
	}

	/// <summary>
	/// Number in the name of the disc sprite ("discSmall1".."discSmall4") for a unit's rarity.
	/// </summary>
	public static int UnitRarityToDiskSpriteNumber(int rarity)
	{
		return UnityEngine.Mathf.Clamp(rarity - 1, 1, 4);
	}
	#endregion
}
