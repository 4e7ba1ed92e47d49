/*
 * Subscription start and end timestamps, which mission progress compares against server time.
 */
using UnityEngine;
using System;

[Serializable]
public class IAPRecords
{
	public int StartSubscriptionTimestamp;
	public int EndSubscriptionTimestamp;
}
