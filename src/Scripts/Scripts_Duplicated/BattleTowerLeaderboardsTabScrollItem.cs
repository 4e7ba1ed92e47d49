/*
 * Holds the four text fields of one leaderboard row, which the leaderboard tab fills per row.
 */
using TMPro;

public class BattleTowerLeaderboardsTabScrollItem : SolvaraMonoBehaviour {
	public TextMeshPro						RankingTextMesh;
	public TextMeshPro						NameTextMesh;
	public TextMeshPro						TurnsTextMesh;
	public TextMeshPro						StageTextMesh;
}
