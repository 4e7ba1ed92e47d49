/*
 * A mail item read from JSON. The server's "_id" field fills MongoId.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class MailData
{
	[JsonProperty(PropertyName = "_id")]
	public string MongoId;
	public int SortPriority;
	public string Title;
	public string Body;
	public int Timestamp;
	public int ExpiryTime;
	public RewardData Reward;
}
