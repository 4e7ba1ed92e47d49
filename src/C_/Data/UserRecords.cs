/*
 * Groups lifetime counters into server-updated and client-updated sets, both created up front.
 */
using UnityEngine;
using System;

[Serializable]
public class UserRecords 
{
	public UserRecordsServerUpdated ServerUpdated = new UserRecordsServerUpdated();
	public UserRecordsClientUpdated ClientUpdated = new UserRecordsClientUpdated();
}
