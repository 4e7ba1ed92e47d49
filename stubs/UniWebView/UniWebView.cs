// Stand-in for the UniWebView plug-in (native web view, not rebuilt): there is no web view on this machine, so a
// load fails on the next frame (OnLoadComplete with success false); nothing is shown. The Escape key, when the
// back button is enabled, asks OnWebViewShouldClose and the view closes (is destroyed) when it answers true.
using UnityEngine;

public struct UniWebViewEdgeInsets
{
	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
	{
	}
}

public static class UniWebViewHelper
{
	public static int screenWidth => Screen.width;
	public static int screenHeight => Screen.height;
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadCompleteDelegate OnLoadComplete;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public string url;
	public UniWebViewEdgeInsets insets;
	public bool autoShowWhenLoadComplete, loadOnStart, backButtonEnable = true;
	bool _loading;

	public void Load() => _loading = true;

	public void Show() { }
	public void Hide() { }
	public void GoBack() { }
	public void CleanCache() { }
	public void SetShowSpinnerWhenLoading(bool show) { }
	public void SetUseWideViewPort(bool use) { }

	void Update()
	{
		if (_loading)
		{
			_loading = false;
			OnLoadComplete?.Invoke(this, false, "No web view on this machine: " + url);
		}
		if (backButtonEnable && Input.GetKeyDown(KeyCode.Escape) && (OnWebViewShouldClose == null || OnWebViewShouldClose(this)))
			Destroy(this);
	}
}
