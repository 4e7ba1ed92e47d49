/*
 * Shows the Battle Tower leaderboard: a header with the player's name, furthest stage, turns and
 * rank, and a scroll list of ranked users. Initialise wires the scroll list and adjusts for tall
 * screens once. On every call it rewrites the header from the service, scrolls back to the top and
 * sizes the list to the ranking count. The list calls back per row to fill or hide each item.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BattleTowerLeaderboardsTab : SolvaraMonoBehaviour {
	[SerializeField] tk2dUIQuickScrollableArea		_quickScroll;

	[SerializeField] TextMeshPro					_nameTextMesh;
	[SerializeField] TextMeshPro					_stageNTurnsTextMesh;
	[SerializeField] TextMeshPro					_rankCountTextMesh;

	bool											_isInitialised;

	#region Public Class Methods
	public void Initialise() {
		if(!_isInitialised) {
			_isInitialised				= true;

			_quickScroll.Initialise();

			// Screens more than 1.75 times taller than wide get 240 more units of visible list.
			if(tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				_quickScroll.ScrollableArea.VisibleAreaLength += 240.0f;
			}

			_quickScroll.OnUpdateScrollItem	+= HandleOnUpdateScrollItem;
		}

		_nameTextMesh.text					= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;

		if(SolvaraMonoSingleton<BattleTowerService>.Instance.MyFurthestStage > 0) {
			// The turns part is added only when turns are above zero, with the singular for
			// exactly one, so stage 5 with 1 turn ends in "1 Turn taken".
			_stageNTurnsTextMesh.text		= "Stage " + SolvaraMonoSingleton<BattleTowerService>.Instance.MyFurthestStage + " " + (SolvaraMonoSingleton<BattleTowerService>.Instance.MyTurnsTaken > 0 ? " / " + SolvaraMonoSingleton<BattleTowerService>.Instance.MyTurnsTaken + (SolvaraMonoSingleton<BattleTowerService>.Instance.MyTurnsTaken > 1 ? " Turns taken" : " Turn taken") : string.Empty);
		}
		else {
			_stageNTurnsTextMesh.text		= string.Empty;
		}

		// A zero or negative rank shows a dash; otherwise "n0" adds group separators, e.g. 12345
		// as 12,345 under an English culture.
		if(SolvaraMonoSingleton<BattleTowerService>.Instance.MyRank <= 0) {
			_rankCountTextMesh.text			= "-";
		}
		else {
			_rankCountTextMesh.text			= SolvaraMonoSingleton<BattleTowerService>.Instance.MyRank.ToString("n0");
		}

		// Jumps to the top without raising scroll events, then refreshes and sets one row per
		// ranked user.
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0.0f);

		_quickScroll.RefreshContent(true);
		_quickScroll.SetContentLength(SolvaraMonoSingleton<BattleTowerService>.Instance.RankingList.Count);
	}
	#endregion


	#region Private Class Methods
	/// <summary>
	/// Rows inside the ranking list get that entry's rank, stage, name, level and turns; rows past
	/// the end are hidden. The item is cast with as, so it must be a
	/// BattleTowerLeaderboardsTabScrollItem.
	/// </summary>
	void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
		List<BattleTowerRankedUserData> rankings					= SolvaraMonoSingleton<BattleTowerService>.Instance.RankingList;

		if(rowIdx < rankings.Count) {
			BattleTowerRankedUserData rankingItem					= rankings[rowIdx];

			BattleTowerLeaderboardsTabScrollItem item				= scrollItem as BattleTowerLeaderboardsTabScrollItem;
			item.RankingTextMesh.text								= rankingItem.Rank.ToString();
			item.StageTextMesh.text									= rankingItem.StageNum.ToString();
			item.NameTextMesh.text									= rankingItem.Name;
			item.TurnsTextMesh.text									= "Lv " + rankingItem.CalculateCurLvl().ToString() + " / " + rankingItem.TurnsTaken.ToString("n0") + (rankingItem.TurnsTaken > 1 ? " Turns taken" : " Turn taken");

			item.gameObject.SetActive(true);
		}
		else {
			scrollItem.gameObject.SetActive(false);
		}
	}
	#endregion
}
