/*
 * Binds one chapter row: it stores the chapter for the panel's click handler, writes a bonus
 * label, loads the chapter image asynchronously and sets a coloured timing label. The timing text
 * depends on the chapter's cycle type and on whether the chapter is before opening, ended,
 * limited-time or running. Blue, red and green gradients mark not started, ended and running.
 * SetTimeLimitedTimingString and GenerateTimeString turn the remaining seconds of a limited window
 * into text.
 */
using UnityEngine;
using System;
using System.Text;

public class AdventurePanelChapterScrollItem : SolvaraMonoBehaviour {
	[SerializeField]
	private tk2dUIItem _btn;
	public tk2dUIItem Btn { get { return _btn; } }

	[SerializeField]
	private TMPro.TextMeshPro _endingTimeTextMesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _bonusTestMesh;
	
	[SerializeField]
	private Renderer _renderer;

    /// <summary>
    /// Read by the panel's chapter click handler to know which chapter this row currently shows.
    /// </summary>
    public ChapterData AssociatedChapterData { get; set; }

	/// <summary>
	/// In each gradient pair, the first colour fills the top corners and the second fills the
	/// bottom corners.
	/// </summary>
	private static Color _notStartedColor1 = SolvaraColor.Water1;
    private static Color _notStartedColor2 = SolvaraColor.Water2;
	private static Color _startedColor1 = SolvaraColor.Grass1;
	private static Color _startedColor2 = SolvaraColor.Green;
	private static Color _endedColor1 = SolvaraColor.Fire1;
	private static Color _endedColor2 = SolvaraColor.Red;
        
        
	public void SetUI(WorldData worldData, ChapterData chapterData) {	
		AssociatedChapterData = chapterData;
		
		SetOpeningTiming(worldData, chapterData);
		
		// Only the first positive bonus is shown, checked in the order coin, XP, then stamina.
		// Values are fractions: CoinBonus 0.5 shows "150% COINS", and StaminaDiscount 0.25 shows
		// "75% STAMINA".
		if (chapterData.PromotionEndTime < SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp) {
			if (chapterData.CoinBonus > 0)  {
				_bonusTestMesh.text = ((1.0f + chapterData.CoinBonus) * 100).ToString("###") + "% COINS";
			} else if (chapterData.XPBonus > 0) {
				_bonusTestMesh.text = ((1.0f + chapterData.XPBonus) * 100).ToString("###") + "% EXP";
			} else if (chapterData.StaminaDiscount > 0) {
				_bonusTestMesh.text = ((1.0f - chapterData.StaminaDiscount) * 100).ToString("###") + "% STAMINA";
			} else {
				_bonusTestMesh.text = string.Empty;
			}
		} else {
			_bonusTestMesh.text = string.Empty;
		}
						
		// The renderer stays hidden until a non-null texture arrives. This keeps a row rebound to
		// another chapter from showing the old image, and a load that returns no texture leaves
		// the renderer hidden.
		_renderer.enabled = false;
		SolvaraMonoSingleton<WorldDataService>.Instance.GetImageFromCacheOrDownload(chapterData.DisplayImageUrl, (string url, Texture2D texture) => {			
			if (texture != null) {
				_renderer.enabled = true;
				_renderer.material.mainTexture = texture;
			} 
		});
	}
	
	public void SetOpeningTiming(WorldData worldData, ChapterData chapterData) {		
		// Normal chapters show no timing label. Every other cycle type handled here shows one.
		switch (chapterData.CycleType) {
			case CycleTypeEnum.Normal:
				this._endingTimeTextMesh.gameObject.SetActive(false);            
				break;
			case CycleTypeEnum.OneOff:    
				this._endingTimeTextMesh.gameObject.SetActive(true);   
				if (StageDataUtility.IsChapterCycleBeforeOpen(chapterData)) {
					DateTime startTime = Utility.UnixTimestampToDateTime(chapterData.GetActivateTime()).ToLocalTime();
					_endingTimeTextMesh.enableVertexGradient = true;                        
					TMPro.VertexGradient grad = new TMPro.VertexGradient();
					grad.topLeft = _notStartedColor1;
					grad.topRight = _notStartedColor1;
					grad.bottomLeft = _notStartedColor2;
					grad.bottomRight = _notStartedColor2;                        
					_endingTimeTextMesh.colorGradient = grad;
					_endingTimeTextMesh.text = "Starts: " + startTime.ToString("ddd d MMM HH:mm");
					// For Chinese, the day-of-month token sits at index 2, after "Starts:" and the
					// weekday. So "Starts: Mon 5 Jan 12:00" becomes "Starts: Mon 5日 Jan 12:00".
					if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString().Contains("Chinese")) {
						string[] tokens = _endingTimeTextMesh.text.Split(' ');
						StringBuilder str = new StringBuilder(tokens[0]);
						for (int i=1;i<tokens.Length;i++) {
							if (i == 2) {
								str.Append(" " + tokens[i] + "日");
							} else {
								str.Append(" " + tokens[i]);
							}
						}
						_endingTimeTextMesh.text = str.ToString();
					}
				} else if (StageDataUtility.IsChapterCycleEnded(chapterData)) {
					_endingTimeTextMesh.enableVertexGradient = true;                        
					TMPro.VertexGradient grad = new TMPro.VertexGradient();
					grad.topLeft = _endedColor1;
					grad.topRight = _endedColor1;
					grad.bottomLeft = _endedColor2;
					grad.bottomRight = _endedColor2;                        
					_endingTimeTextMesh.colorGradient = grad;
					_endingTimeTextMesh.text = "Closed...";
				} else if (chapterData.IsLimitedTime) {
					this.SetTimeLimitedTimingString(worldData, chapterData);
				} else {
					_endingTimeTextMesh.enableVertexGradient = true;                        
					TMPro.VertexGradient grad = new TMPro.VertexGradient();
					grad.topLeft = _startedColor1;
					grad.topRight = _startedColor1;
					grad.bottomLeft = _startedColor2;
					grad.bottomRight = _startedColor2;
					_endingTimeTextMesh.colorGradient = grad;
					// Running chapters show their deactivation time converted to local time.
					DateTime endTime = Utility.UnixTimestampToDateTime(chapterData.GetDeactivateTime()).ToLocalTime();
					_endingTimeTextMesh.text = "Ends: " + endTime.ToString("ddd d MMM HH:mm");
				}
				break;
				
			case CycleTypeEnum.Weekly:    
			case CycleTypeEnum.Daily:
				this._endingTimeTextMesh.gameObject.SetActive(true);   
				// Daily and weekly chapters show their next activation time whenever the cycle is
				// not open, with no separate ended state.
				if (!StageDataUtility.IsChapterCycleOpen(chapterData)) {
					DateTime startTime = Utility.UnixTimestampToDateTime(chapterData.GetNextActivateTime()).ToLocalTime();
					_endingTimeTextMesh.enableVertexGradient = true;                        
					TMPro.VertexGradient grad = new TMPro.VertexGradient();
					grad.topLeft = _notStartedColor1;
					grad.topRight = _notStartedColor1;
					grad.bottomLeft = _notStartedColor2;
					grad.bottomRight = _notStartedColor2;
					_endingTimeTextMesh.colorGradient = grad;
					_endingTimeTextMesh.text = "Starts: " + startTime.ToString("ddd d MMM HH:mm");
					if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString().Contains("Chinese")) {
						string[] tokens = _endingTimeTextMesh.text.Split(' ');
						StringBuilder str = new StringBuilder(tokens[0]);
						for (int i=1;i<tokens.Length;i++) {
							if (i == 2) {
								str.Append(" " + tokens[i] + "日");
							} else {
								str.Append(" " + tokens[i]);
							}
						}
						_endingTimeTextMesh.text = str.ToString();
						// Unlike the one-off branch, this branch also replaces the label's font
						// with one returned by DynamicAssetsManager.
						_endingTimeTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetFontData(false, _endingTimeTextMesh.font);
					}
				} else if (chapterData.IsLimitedTime) {
					this.SetTimeLimitedTimingString(worldData, chapterData);
				} else {
					_endingTimeTextMesh.enableVertexGradient = true;                        
					TMPro.VertexGradient grad = new TMPro.VertexGradient();
					grad.topLeft = _startedColor1;
					grad.topRight = _startedColor1;
					grad.bottomLeft = _startedColor2;
					grad.bottomRight = _startedColor2;
					_endingTimeTextMesh.colorGradient = grad;
					DateTime endTime = Utility.UnixTimestampToDateTime(chapterData.GetDeactivateTime()).ToLocalTime();
					_endingTimeTextMesh.text = "Ends: " + endTime.ToString("ddd d MMM HH:mm");
				}
				break;
		}
	}
	
	private void SetTimeLimitedTimingString(WorldData worldData, ChapterData chapterData) {
		bool isTimeStarted = false; 
		bool isTimeFinished =  false;
		int durationRemaining = 0;			
		StageDataUtility.ProcessTimeLimitedEvent(worldData, chapterData, out isTimeStarted,  out isTimeFinished,  out durationRemaining);
		// Running windows show the time left, finished ones show "Time Over!", and windows not yet
		// started show the limit taken from durationRemaining.
		if (isTimeStarted && !isTimeFinished) {
			_endingTimeTextMesh.enableVertexGradient = true;                        
			TMPro.VertexGradient grad = new TMPro.VertexGradient();
			grad.topLeft = _startedColor1;
			grad.topRight = _startedColor1;
			grad.bottomLeft = _startedColor2;
			grad.bottomRight = _startedColor2;
			_endingTimeTextMesh.colorGradient = grad;
			_endingTimeTextMesh.text = this.GenerateTimeString(durationRemaining) +" left!";
		} else if (isTimeFinished) {
			_endingTimeTextMesh.enableVertexGradient = true;
			TMPro.VertexGradient grad = new TMPro.VertexGradient();
			grad.topLeft = _endedColor1;
			grad.topRight = _endedColor1;
			grad.bottomLeft = _endedColor2;
			grad.bottomRight = _endedColor2;
			_endingTimeTextMesh.colorGradient = grad;
			_endingTimeTextMesh.text = "Time Over!";
		} else {
			_endingTimeTextMesh.enableVertexGradient = true;                        
			TMPro.VertexGradient grad = new TMPro.VertexGradient();
			grad.topLeft = _startedColor1;
			grad.topRight = _startedColor1;
			grad.bottomLeft = _startedColor2;
			grad.bottomRight = _startedColor2;
			_endingTimeTextMesh.colorGradient = grad;
			_endingTimeTextMesh.text = "Time Limit: " + this.GenerateTimeString(durationRemaining);
		}
	}
	/// <summary>
	/// Reports only the largest whole unit, truncated. For example, 90000 gives "1 day", 7200 gives
	/// "2 hours", 150 gives "2 mins" and 59 gives "0 min". Negative input returns an empty string.
	/// </summary>
	private string GenerateTimeString(int secs) {
		int numRes;
		if (secs >= 0 ) {
			if ((numRes = secs / 86400) > 0) {
				return (numRes + (numRes > 1 ? " days" : " day"));
			} else if ((numRes = secs / 3600) > 0) {
				return (numRes + (numRes > 1 ? " hours" : " hour"));
			} else if ((numRes = secs / 60) >= 0) {
				return (numRes + (numRes > 1 ? " mins" : " min"));
			}
		}
		return string.Empty;
	}
}
