// Stand-in for Photon PUN 1.x's PhotonView, PunRPC, PhotonMessageInfo and PhotonTargets (Photon cloud not rebuilt).
// With the local player alone in the room, an RPC whose targets include this player (MasterClient, or the
// local player itself) runs at once on the [PunRPC] methods of that name on the MonoBehaviours of the view's
// GameObject, a trailing PhotonMessageInfo parameter getting the local player as sender; Others/OthersBuffered reach
// nobody and are dropped.
using System;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { Others, MasterClient, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
	public PhotonPlayer sender;
}

public class PhotonView : MonoBehaviour
{
	public int viewID;

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
		if (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
		ExecuteRpc(methodName, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (targetPlayer == PhotonNetwork.player) ExecuteRpc(methodName, parameters);
	}

	void ExecuteRpc(string methodName, object[] parameters)
	{
		parameters = parameters ?? new object[0];
		PhotonMessageInfo info = new PhotonMessageInfo { sender = PhotonNetwork.player };
		foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), false)) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == parameters.Length)
						m.Invoke(mb, parameters);
					else if (ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo))
					{
						object[] args = new object[ps.Length];
						parameters.CopyTo(args, 0);
						args[parameters.Length] = info;
						m.Invoke(mb, args);
					}
				}
			}
		}
	}
}
