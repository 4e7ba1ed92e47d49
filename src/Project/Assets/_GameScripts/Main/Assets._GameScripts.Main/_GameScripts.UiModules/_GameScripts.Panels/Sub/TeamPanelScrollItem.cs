/*
 * Shows one team as a row of unit icons under a "TEAM n" title. The index overload reads the team
 * from the user's saved data, appends FriendUnit when set, and passes the array to the array
 * overload, which fills the icons in order.
 */
using TMPro;
using UnityEngine;

public class TeamPanelScrollItem : SolvaraMonoBehaviour
{
    public TextMeshPro TeamTitleTextMesh;
    public TeamPanelUnitIcon[] UnitIcons;

    public UserUnitData FriendUnit { get; set; }

    /// <summary>
    /// Enables only the first count icons; hidden icons are still filled by SetDisplayTeam.
    /// </summary>
    public void SetDisplayUnitCount(int count)
    {
        for (int i = 0; i < UnitIcons.Length; i++)
        {
            UnitIcons[i].gameObject.SetActive(i < count);
        }
    }

    public void SetDisplayTeam(int teamIdx)
    {
        // The title is 1-based, so index 0 shows "TEAM 1".
        TeamTitleTextMesh.text = "TEAM " + (teamIdx + 1);

        UserUnitData[] team = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(teamIdx);
        if (FriendUnit != null)
        {
            // Array.Resize puts a new, longer array in the local variable and leaves the saved
            // team at its length; a 4-slot team becomes 5 with the friend last.
            System.Array.Resize(ref team, team.Length + 1);
            team[team.Length - 1] = FriendUnit;
        }
        SetDisplayTeam(team);
    }

    public void SetDisplayTeam(UserUnitData[] team)
    {
        for (int i = 0; i < UnitIcons.Length; i++)
        {
            UserUnitData unit = i < team.Length ? team[i] : null;
            UnitIcons[i].AssociatedUserUnit = unit;

            // Empty slots and icons past the team's end show the "blank" sprite and no level.
            if (unit == null)
            {
                UnitIcons[i].IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), "blank");
                UnitIcons[i].LevelTextMesh.text = string.Empty;
            }
            else
            {
                UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unit.UnitNum);
                UnitIcons[i].IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unit.UnitNum), unit.UnitNum.ToString());
                UnitIcons[i].LevelTextMesh.text = "Lv " + unit.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
            }
        }
    }
}
