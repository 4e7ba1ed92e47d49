// Stand-in for the GoPlay SDK (GoPlaySDK.GoPlaySdk, Singleton<T>, IResult, Gender; the GoPlay account service is not
// rebuilt): no account is ever signed in; Login and Register answer failure through OnLogin/OnRegister.
using System;
using UnityEngine;

namespace GoPlaySDK
{
	public enum Gender { Other }

	public interface IResult
	{
		bool Succeeded { get; }
		string Message { get; }
		int ErrorCode { get; }
	}

	public class GoPlayResult : IResult
	{
		public bool Succeeded { get; set; }
		public string Message { get; set; }
		public int ErrorCode { get; set; }
	}

	public class GoPlayUser
	{
		public int Id;
	}

	public class GoPlaySession
	{
		public bool HasLoggedIn { get { return false; } }
		public GoPlayUser CurrentUser { get { return null; } }
	}

	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T _instance;

		public static T Reference { get { return _instance; } }

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<T>();
				}
				return _instance;
			}
		}
	}

	public class GoPlaySdk : Singleton<GoPlaySdk>
	{
		public bool UseLiveServer;
		public readonly GoPlaySession UserSession = new GoPlaySession();

		public event Action<IResult> OnLogin;
		public event Action<IResult> OnRegister;
		public event Action<IResult> OnLogOut;

		public void Login(string userName, string password)
		{
			if (OnLogin != null) OnLogin(new GoPlayResult { Message = "No GoPlay account is linked." });
		}

		public void Register(string userName, string password, string email, string nickName, Gender gender, string referralCode)
		{
			if (OnRegister != null) OnRegister(new GoPlayResult { Message = "No GoPlay account can be made here." });
		}

		public void LogOut() { }
	}
}
