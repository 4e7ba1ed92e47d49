// Stand-in for 2D Toolkit's tk2dUIManager, tk2dUICamera, tk2dCamera, tk2dCameraAnchor and tk2dUIAudioManager
// (plug-in not rebuilt). Each Instance finds the object in the scene or makes one. The UI manager reads the mouse
// that the host sets (Input): a press on an item (the nearest one whose collider holds the point under the mouse)
// presses it, holding holds it, letting go releases it, and clicks it when the mouse is still over it; the host's
// tap (tk2dUIItem.Tap) is a finger on the item: the mouse is down at the item, which it presses, and lets go over it
// two frames later. The camera's screen is Unity's Screen; the audio manager plays nothing but keeps what it was asked to play.
using System.Collections.Generic;
using UnityEngine;

public struct tk2dUITouch
{
	public Vector2 position;
}

public class tk2dUICamera : MonoBehaviour { }

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager _instance;
	public static tk2dUIManager Instance => tk2dCamera.FindOrMake(ref _instance);
	internal static void Touch() => _ = Instance;

	public bool InputEnabled = true;
	public tk2dUITouch ResultTouch;
	public tk2dUIItem HitUIItem;
	tk2dUIItem _pressed;
	readonly List<(tk2dUIItem item, int upFrame)> _taps = new List<(tk2dUIItem, int)>();

	public Camera GetUICameraForControl(GameObject control) => tk2dCamera.Instance.ScreenCamera;

	public tk2dUICamera Gettk2dUICameraForControl(GameObject control)
	{
		GameObject cameraObject = GetUICameraForControl(control).gameObject;
		tk2dUICamera uiCamera = cameraObject.GetComponent<tk2dUICamera>();
		return uiCamera != null ? uiCamera : cameraObject.AddComponent<tk2dUICamera>();
	}

	internal void Tap(tk2dUIItem item)
	{
		item.Press();
		UnityHost.SetMouse(item.transform.position, true);
		_taps.Add((item, Time.frameCount + 2));
	}

	void Update()
	{
		foreach (var tap in _taps.ToArray())
			if (Time.frameCount >= tap.upFrame && _taps.Remove(tap))
			{
				UnityHost.SetMouse(Input.mousePosition, false);
				if (tap.item != null) tap.item.Release(tap.item.gameObject.activeInHierarchy);
			}
		if (_taps.Count > 0) return;
		bool held = Input.GetMouseButton(0);
		if (!held && _pressed == null) return;
		ResultTouch.position = Input.mousePosition;
		HitUIItem = InputEnabled && Gettk2dUICameraForControl(gameObject).enabled ? ItemAt(tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition)) : null;
		if (Input.GetMouseButtonDown(0))
		{
			_pressed = HitUIItem;
			if (_pressed != null) _pressed.Press();
		}
		else if (_pressed != null && held) _pressed.Hold();
		else if (_pressed != null)
		{
			tk2dUIItem item = _pressed;
			_pressed = null;
			item.Release(item == HitUIItem);
		}
	}

	static tk2dUIItem ItemAt(Vector3 point)
	{
		tk2dUIItem hit = null;
		float nearest = float.PositiveInfinity;
		foreach (tk2dUIItem item in FindObjectsOfType<tk2dUIItem>())
		{
			Collider c = item.GetComponent<Collider>();
			if (!item.enabled || c == null || !c.enabled) continue;
			Bounds b = c.bounds;
			if (point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y && b.min.z < nearest)
			{
				hit = item;
				nearest = b.min.z;
			}
		}
		return hit;
	}
}

public class tk2dCamera : MonoBehaviour
{
	static tk2dCamera _instance;
	public static tk2dCamera Instance => FindOrMake(ref _instance);

	internal static T FindOrMake<T>(ref T cached) where T : MonoBehaviour
	{
		if (cached == null) cached = FindObjectOfType<T>();
		if (cached == null) cached = new GameObject(typeof(T).Name).AddComponent<T>();
		return cached;
	}

	public Rect ScreenExtents => new Rect(0, 0, Screen.width, Screen.height);

	public Camera ScreenCamera
	{
		get
		{
			Camera c = GetComponent<Camera>();
			return c != null ? c : gameObject.AddComponent<Camera>();
		}
	}
}

// Nothing is drawn, so the anchor leaves the transform where it is.
public class tk2dCameraAnchor : MonoBehaviour
{
	public Vector2 AnchorOffsetPixels;
	public Camera AnchorCamera;

	public void ForceUpdateTransform() { }
}

public class tk2dUIAudioManager : MonoBehaviour
{
	static tk2dUIAudioManager _instance;
	public static tk2dUIAudioManager Instance => tk2dCamera.FindOrMake(ref _instance);

	public AudioClip BgmClip;
	public bool BgmOn = true;

	public void Play(AudioClip clip) { }

	public void PlayBgm(AudioClip clip) => BgmClip = clip;

	public void FadeBgm(float volume = 0f) { }

	public void FadeBgmForSeconds(float seconds, float volume) { }
}
