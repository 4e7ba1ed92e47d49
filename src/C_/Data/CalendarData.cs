using System;
using Newtonsoft.Json;

/// <summary>
/// A month of the login calendar: one reward per day logged in (28 days).
/// </summary>
[Serializable]
public class CalendarData
{
	[Serializable]
	public class CalendarDayReward
	{
		public RewardData Reward;
	}

	[JsonProperty(PropertyName = "_id")]
	public string Id; // "<year>-<month>"
	public int Month;
	public CalendarDayReward[] CalendarReward;
}
