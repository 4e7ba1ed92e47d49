/*
 * Shows the news page in a native web view inside a tk2d frame. AnimateIn sizes the frame once,
 * then on each call adds a UniWebView with user, build, platform, language and region in the
 * query. It fits the view inside the frame with screen-relative insets and animates a loading
 * label until the load finishes. A successful load reveals the view, while a failed load or the
 * close button goes through AnimateOut, which records the view time and destroys the panel object.
 */
using UnityEngine;
using System.Collections;
using Prime31;

public class WebViewPanel : SolvaraMonoSingletonPanel<WebViewPanel>
{
	public static bool			ShowNews					= false;

	[SerializeField] 	GameObject							_headerRootGO;
	[SerializeField] 	tk2dCameraAnchor					_cameraAnchor;
	[SerializeField] 	tk2dUIItem							_closeBtn;
	[SerializeField] 	TMPro.TextMeshPro					_loadingTextMesh;

	[SerializeField]	tk2dSlicedSprite					_frame;
	[SerializeField]	tk2dSlicedSprite					_bg;
	[SerializeField]	tk2dSlicedSprite					_bevel;
	[SerializeField]	tk2dSprite							_overlay;

	private				bool								_isInitialised				= false;
	private				UniWebView							_webView					= null;

	public override bool	IsShowing					{ get { return _headerRootGO.activeSelf; } }
	
	#region Super Class Overrides

	public override void AnimateIn (float offset = 0)
	{
		transform.position = new Vector3 (0f, 0f, -1000f);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_closeBtn.OnClick 	+= HandleCloseBtnOnClick;

			// Heights follow the screen. On a 1280-unit screen the background becomes 1254, the
			// frame 1292 and the bevel 1055.
			Vector2 dim = _bg.dimensions;
			dim.y = tk2dCamera.Instance.ScreenExtents.height - 26;
			_bg.dimensions = dim;
			dim = _frame.dimensions;
			dim.y = tk2dCamera.Instance.ScreenExtents.height + 12;
			_frame.dimensions = dim;
			dim = _bevel.dimensions;
			dim.y = tk2dCamera.Instance.ScreenExtents.height - 225;
			_bevel.dimensions = dim;
			_overlay.transform.position = new Vector3 (_overlay.transform.position.x, _bg.transform.position.y - _bg.dimensions.y + _overlay.GetBounds().max.y,
			                                            _overlay.transform.position.z);

			_backBtn.OnClick	+= HandleBackBtnOnClick;
		}

		_headerRootGO.SetActive (true);
		// Reset so the loading coroutine keeps animating until OnLoadComplete succeeds.
		_isShowing = false;

		// Set up camera
		_cameraAnchor.AnchorCamera = tk2dUIManager.Instance.GetUICameraForControl (gameObject);
		_cameraAnchor.ForceUpdateTransform ();

		// Start grabbing news from the game server
		_webView = gameObject.AddComponent <UniWebView>();
		_webView.OnLoadComplete 		+= OnLoadComplete;
		_webView.OnWebViewShouldClose 	+= OnWebViewShouldClose;
		_webView.autoShowWhenLoadComplete = false;
		// Loading is manual, and the view stays hidden until OnLoadComplete calls Show.
		_webView.loadOnStart = false;
		_webView.backButtonEnable = false;
		_webView.CleanCache();
		_webView.SetShowSpinnerWhenLoading (false);

		string url = "?uid=" + PersistentDataController.Instance.User.MongoId +
					"&build=" + GameGlobals.Build +
					"&os=" + Application.platform +
					"&lan=" + (int) (PersistentDataController.Instance.User.PreferredLanguage) +
					"&region=" + GameGlobals.Region;
		_webView.url = GameGlobals.WebServerAddrHttp + "/news/index.php" + url;

		// Centres a page 0.677 times the screen height wide. At 1536x2048 the offset is (1536 -
		// 1386.5) / 2 ≈ 74.75; at 1080x1920 it is 0.
		float leftOffset = Mathf.Max (0, (UniWebViewHelper.screenWidth - UniWebViewHelper.screenHeight * 0.677f) / 2);

		int topInset 	= (int) (UniWebViewHelper.screenHeight * 185 / 1920);
		// Screens less tall than 17:10 get a larger top inset: at 1536x2048 it is 2048*185/1620 =
		// 233 instead of 197. The side insets there become 64 + 74.75, truncated to 138.
		if (1f * UniWebViewHelper.screenHeight / UniWebViewHelper.screenWidth < 17f / 10)
		{
			topInset 	= (int) (UniWebViewHelper.screenHeight * 185 / 1620);
		}
		int bottomInset = (int) (UniWebViewHelper.screenHeight * 56 / 1920);
		int leftInset 	= (int) (UniWebViewHelper.screenWidth * 45 / 1080 + leftOffset);
		int rightInset 	= (int) (UniWebViewHelper.screenWidth * 45 / 1080 + leftOffset);

		_webView.insets = new UniWebViewEdgeInsets (topInset, leftInset, bottomInset, rightInset);

		_webView.SetUseWideViewPort (false);
		_webView.Load();

		StartCoroutine (AnimateLoadingTextWithDots ());
	}

	public override void AnimateOut (bool setInactive)
	{
		_isShowing = false;
		if (_webView == null)
		{
			return;
		}

		_webView.Hide();
		_webView.OnWebViewShouldClose 	-= OnWebViewShouldClose;
		_webView.OnLoadComplete 		-= OnLoadComplete;
		_webView = null;

		// Closing clears ShowNews and stamps the preference with the server time.
		WebViewPanel.ShowNews = false;
		PersistentDataController.Instance.UserPref.NewsPanelLastViewTimestamp = GeneralService.Instance.TryGetServerTime;

		EtceteraAndroid.enableImmersiveMode (true);

		_headerRootGO.SetActive (false);
		// Destroys the panel object, which also ends its coroutine and the web view component.
		Destroy (gameObject);
	}

	#endregion

	#region Event Handlers
	private void HandleBackBtnOnClick ()
	{
		// Back navigates the page history instead of closing the panel.
		_webView.GoBack ();
	}

	private void HandleCloseBtnOnClick ()
	{
		AnimateOut (true);
	}

	private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
		// Unsubscribes first, so a later load in the same view doesn't rerun this handler.
		_webView.OnLoadComplete -= OnLoadComplete;

		if (success)
		{
			// show url content
			_isShowing = true;
			webView.Show();
			webView.SetShowSpinnerWhenLoading (true);
		}
		else
		{
			HandleCloseBtnOnClick ();
			_webView = null;
		}
	}

	private bool OnWebViewShouldClose(UniWebView webView)
	{
		// Allows only the current view to close. This path hides the header but, unlike
		// AnimateOut, leaves the panel object and ShowNews as they are.
		if (webView == _webView)
		{
			_webView.Hide();
			Destroy (_webView);
			_webView.OnLoadComplete 		-= OnLoadComplete;
			_webView.OnWebViewShouldClose 	-= OnWebViewShouldClose;
			_webView = null;
			
			_headerRootGO.SetActive (false);
			return true;
		}

		return false;
	}

	private IEnumerator AnimateLoadingTextWithDots ()
	{
		_loadingTextMesh.gameObject.SetActive (true);

		int state = 0;
		while (!_isShowing)
		{
			yield return new WaitForSeconds (0.37f);
			// Stops early if the label has been destroyed.
			if (_loadingTextMesh != null)
			{
				switch (state)
				{
				case 0: _loadingTextMesh.text = "Loading"; break;
				case 1: _loadingTextMesh.text = "Loading."; break;
				case 2: _loadingTextMesh.text = "Loading.."; break;
				default: _loadingTextMesh.text = "Loading..."; break;
				}
				// Cycles through 0, 1, 2, 3 and back to 0, one dot more per 0.37 s step.
				state = ++state % 4;
			}
			else
			{
				yield break;
			}
		}

		_loadingTextMesh.gameObject.SetActive (false);
	}
	#endregion
}
