// Stand-in for Photon PUN 1.x's PhotonPlayer (Photon cloud not rebuilt): the one local player, who is the master
// client while in a room; custom properties are kept here and merged by SetCustomProperties (a null value removes a key).
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public string name = "";
	public readonly Hashtable customProperties = new Hashtable();

	public int ID { get { return 1; } }
	public bool isMasterClient { get { return PhotonNetwork.isMasterClient; } }

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(propertiesToSet))
		{
			if (kv.Value == null) customProperties.Remove(kv.Key);
			else customProperties[kv.Key] = kv.Value;
		}
	}
}
