/*
 * Device push token, with integer device type and status codes.
 */
using UnityEngine;
using System;

[Serializable]
public class UserPushNotification 
{
	public string DeviceToken;
	public int DeviceType;
	public int DeviceStatus;
}
