/*
 * Puts the Bleed status on every non-null opposing unit in a single pass. For each one it attaches
 * a pooled BleedEffect above the unit, shows a red toast and adds or refreshes a BleedStatus
 * lasting TurnDuration turns. _isActive is set in Activate and cleared when the pass ends.
 */
using UnityEngine;
using System.Collections;

public class RuptureFS : FriendshipSkillBase
{
    bool _isActive;

    public int TurnDuration;
    public BleedEffect BleedPrefab;

    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        return "Inflict the 'Bleed' status on all enemies for " + TurnDuration + " turns.";
    }

    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);

        // Warms a pool of 10 bleed effects.
        ObjectPoolManager.CreatePool (BleedPrefab.gameObject, 10);
    }

    public override void Activate ()
    {
        _isActive = true;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    IEnumerator ActivateEnumerator()
    {

        UnitEntity[] enemies = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx (_unitEntity.TeamIndex));
        for (int i = 0; i < enemies.Length; i++)
        {
            if (enemies [i] != null)
            {
                GameObject go = ObjectPoolManager.InstantiateGO (BleedPrefab.gameObject);
                BleedEffect bleedEffect = go.GetComponent<BleedEffect> ();
                bleedEffect.transform.parent = enemies [i].transform;
                // Places the effect Radius + 10 above the enemy's centre, at local z 0.1.
                bleedEffect.transform.localPosition = new Vector3(0, enemies [i].AssignedUnitData.Radius + 10f, 0.1f);
                bleedEffect.Activate();
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(enemies [i].transform.position, "BLEED", SolvaraColor.Red, SolvaraColor.Red, 0.75f);

                // An existing bleed is reused: its name, duration and remaining turns are reset to
                // TurnDuration, so a second cast refreshes the status instead of adding another.
                BleedStatus status = enemies [i].StatusControl.Find <BleedStatus> (null, null);
                if (status == null)
                {
                    status = new BleedStatus ();
                    status.Name = name;
                    status.Duration = TurnDuration;
                    enemies [i].StatusControl.Add (status, _unitEntity);
                }
                else
                {
                    status.Name = name;
                    status.Duration = TurnDuration;
                    status.Remaining = TurnDuration;
                }
            }
        }

        // The enumerator never yields before this point, so the flag clears on the first step in
        // which the controller advances it.
        _isActive = false;
        yield break;

    }

}
